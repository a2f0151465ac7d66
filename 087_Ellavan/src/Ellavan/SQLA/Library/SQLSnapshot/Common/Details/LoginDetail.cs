using System.Collections.Generic;

namespace Ellavan.SQLA.Library.SQLSnapshot.Common.Details
{
    /// <summary>
    /// Детали панели Logins
    /// </summary>
    public class LoginDetail : Detail
    {
        /// <summary>
        /// Возвращает тип деталей
        /// </summary>
        public override DetailsType detailsType
        {
            // Always Login; this class derives from Detail and has no database field.
            get
            {
                return DetailsType.Login;
            }
        }

        /// <summary>
        /// The roles and securables lists start empty; the flags and dates are strings that start
        /// empty.
        /// </summary>
        public LoginDetail()
        {
        }

        /// <summary>
        /// Принципал ИД
        /// </summary>
        public string principal_id = string.Empty;

        /// <summary>
        /// Принципал ролии
        /// </summary>
        public List<string> roles = new List<string>();

        /// <summary>
        /// Тип логина
        /// </summary>
        public string type_desc = string.Empty;

        /// <summary>
        /// Флаг "отключен"
        /// </summary>
        public string is_disabled = string.Empty;

        /// <summary>
        /// Дата создания
        /// </summary>
        public string create_date = string.Empty;

        /// <summary>
        /// Дата обновления
        /// </summary>
        public string modify_date = string.Empty;

        /// <summary>
        /// Имя базы данных по умолчанию
        /// </summary>
        public string default_database_name = string.Empty;

        /// <summary>
        /// Имя языка по умолчанию
        /// </summary>
        public string default_language_name = string.Empty;

        /// <summary>
        /// Флаг "полиси проверен"
        /// </summary>
        public string is_policy_checked = string.Empty;

        /// <summary>
        /// Флаг "проверка на окончание"
        /// </summary>
        public string is_expiration_checked = string.Empty;

        /// <summary>
        ///  Хэш пароля
        /// </summary>
        public string password_hash = string.Empty;

        /// <summary>
        /// Список securables сервера
        /// </summary>
        public List<string> securables = new List<string>();
    }
}
