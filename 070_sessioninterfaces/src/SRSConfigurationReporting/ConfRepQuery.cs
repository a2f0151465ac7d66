using System;
using System.Windows.Forms;

using System.Data.SqlClient;
using System.Resources;

namespace sessioninterfaces.SRSConfigurationReporting
{
    /// <summary>
    /// Common configuration reporting queries
    /// </summary>
    public static class ConfRepQuery
    {
        // зарезервированные сессии
        /// <summary>
        /// Получает символическое значение запроса SQL для выбора ID текущей сессии и обновления столбца LEVEL.
        /// </summary>
        public static String SelectSessionID = @"update  [Conf_Object] set [Level]=null; update [Conf_Object] set [Level]=1 from Conf_Object a inner join Sessions b on a.sessionID = b.id  where b.equals(b.domainobjectid,0x30303030303030303030303030303030)  ";        public static String ZeroSessionID   = @"UPDATE [Conf_Object] SET [Level]= 0 where sessionid ='000000000000000000000000000000000000000000000000' ";    
        /// <summary>
        /// Получает символическое значение запроса SQL для создания в базе данных таблиц Conf_Session, Conf_ObjectType, Conf_ObjectProperty, Conf_Object и Conf_PropertyValue.
        /// </summary>
        public static String CreateTables { get { return
            @" CREATE TABLE [Conf_Object] (" +
              @"    [ObjectGUID] [char] (200) COLLATE db_danish_norwegian_ci_as_sc_ks_ws NOT NULL ," +
              @"    [ObjectType] [int] NOT NULL ," +
              @"    [SessionID] [char] (200) COLLATE db_danish_norwegian_ci_as_sc_ks_ws NOT NULL ," +
              @"    [Level] [int] NULL ," +
              @"    [Name] [char] (255) COLLATE db_danish_norwegian_ci_as_sc_ks_ws NOT NULL " +
              @") ON [PRIMARY] ;" +

              @" CREATE TABLE [Conf_ObjectType] (" +
              @"    [ID] [int] IDENTITY (1, 1) NOT NULL ," +
              @"    [Type] [varchar] (64) COLLATE db_danish_norwegian_ci_as_sc_ks_ws NOT NULL " +
              @") ON [PRIMARY] ;" +

              @" CREATE TABLE [Conf_ObjectProperty] (" +
              @"    [ID] [int] IDENTITY (1, 1) NOT NULL ," +
              @"    [Property] [varchar] (64) COLLATE db_danish_norwegian_ci_as_sc_ks_ws NULL " +
              @") ON [PRIMARY] ;" +

             @" CREATE TABLE [Conf_Session] (" +
               @"    [ID] [char] (200) COLLATE db_danish_norwegian_ci_as_sc_ks_ws NOT NULL ," +
               @"    [Date] [datetime] NOT NULL " +
               @") ON [PRIMARY] ;" +

             @" CREATE TABLE [Conf_PropertyValue] (" +
               @"    [ObjectGUID] [char] (200) COLLATE db_danish_norwegian_ci_as_sc_ks_ws NULL ," +
               @"    [ObjectPropertyID] [int] NOT NULL , " +
               @"    [Value] [varchar] (900) COLLATE db_danish_norwegian_ci_as_sc_ks_ws NULL , " +
               @"    [BeforeValue] [varchar] (900) COLLATE db_danish_norwegian_ci_as_sc_ks_ws NULL , " +
               @"    [SessionID] [char] (200) COLLATE db_danish_norwegian_ci_as_sc_ks_ws NOT NULL , " +
               @"    [ObjectType] [int] NOT NULL " +
               @") ON [PRIMARY] ;"; 
        }}

        /// <summary>
        /// Получает символическое значение запроса SQL для удаление таблиц Conf_Session, Conf_ObjectType, Conf_ObjectProperty, Conf_Object и Conf_PropertyValue.
        /// </summary>
        public static String DeleteTables { get {
            // CreateTables declares no foreign keys or other constraints between these tables, so
            // the drop order does not affect whether a drop succeeds.
            return
             @"drop table Conf_ObjectProperty;" +
             @"drop table Conf_ObjectType;" +
             @"drop table Conf_Object ;" +
             @"drop table Conf_Session ; " +
             @"drop table Conf_PropertyValue ; ";

        }
        }

        /// <summary>
        /// Получает символическое значение запроса SQL для выбора дат, когда настройки определенных объектов менялись.
        /// </summary>
        public static String GetSessions {
            get {
                // Sessions are returned newest first. Nothing makes Date unique, so several
                // sessions can share one date and their relative order is then unspecified.
                return
                " SELECT [Conf_Session].[Date] FROM [Conf_Session] order by Date desc ";
            }
        }

        /// <summary>
        /// Получает символическое значение запроса SQL для добавления новой сессии с датой @Date.
        /// </summary>
        public static String AddSession {
            get {
                // NEWID() is converted to its 36-character text form and stored in char(200),
                // which pads it on the right with spaces. Nothing stops two sessions from having
                // the same @Date.
                return
                @" DECLARE @NewSessionID char (200)" +
                @" SELECT @NewSessionID = NEWID()" +
                @" INSERT INTO [conf_session] (Date, id)" +
                @" values (@Date, @NewSessionID ) ";
            }
        }

        /// <summary>
        /// Получает символическое значение запроса SQL для удаления сессии с датой @Date.
        /// </summary>
        public static String RemoveSession {
            get {
                // The session is found by date. If several share @Date, the variable takes the ID
                // from only one matching row, so only that session is removed. If none match, the
                // variable stays NULL, "= NULL" matches no row, and nothing is deleted.
                return

                @" DECLARE @DeleteSessionID  char (200) " +
                @" select @DeleteSessionID = Id FROM Conf_Session WHERE Conf_Session.Date = @Date" +
                @" DELETE FROM [conf_session] WHERE [Id] = @DeleteSessionID " +
                @" DELETE FROM [conf_PropertyValue] WHERE [SessionID] = @DeleteSessionID " +
                @" DELETE FROM [conf_Object] WHERE [SessionID] = @DeleteSessionID ";
            }
        }

        /// <summary>
        /// Получает символическое значение запроса SQL для выбора объекта с идентификатором @ObjectGUID, типом @ObjectType и данной сессии.
        /// </summary>
        public static String GetObject {
            get {
                // IDs are stored space-padded in char(200), but SQL Server ignores trailing spaces
                // in equality, so an unpadded 36-character GUID string still matches.
                return

                @" SELECT ObjectGUID, ObjectType, [Name], SessionID" +
                @" FROM Conf_Object " +
                @" WHERE ObjectGUID = @ObjectGUID " +
                @" AND ObjectType = @ObjectType " +
                @" AND SessionID = @SessionID " ;
            }
        }

        /// <summary>
        /// Получает символическое значение запроса SQL для выбора свойства объекта с данным типом и заданной сессией.
        /// </summary>
        public static String GetObjectProperties {
            get {
                // Returns the values for every object of the given type in one session, not for a
                // single object.
                return

                @" SELECT  [ObjectGUID], [ObjectProperty], [Value], [BeforeValue] " +
                @"  from [conf_PropertyValue] " +
                @" WHERE  [ObjectType] = @ObjectType " +
                
                @" AND SessionID = @SessionID ";
            }
        }

        /// <summary>
        /// Получает символическое значение запроса SQL для выбора идентификатор типа объекта.
        /// </summary>
        public static String GetObjectTypeByID {
            get {
                // ID is an IDENTITY starting at 1, so 0 or a negative @ID returns no row.
                return

                @" SELECT  Type " +
                @" from Conf_ObjectType " +
                @" WHERE  ID=@ID ";
            }
        }

        /// <summary>
        /// Получает символическое значение запроса SQL для выбора идентификатора уникального имени.
        /// </summary>
        public static String GetObjectGuidByID {
            get {
                // There is no session filter, and Conf_Object holds one row per object per
                // session. A name stored in three sessions yields three rows.
                return
                @" SELECT  [ObjectGuid] " +
                @" from [Conf_Object] " +
                @" WHERE [ObjectType]=@ObjectType AND [Name]=@Name ";
            }
        }

        /// <summary>
        /// Получает символическое значение запроса SQL для выбора имени свойства объекта по идентификатору свойства объекта.
        /// </summary>
        public static String GetPropertyNameByID {
            get {
                // ID is an IDENTITY starting at 1, so 0 or a negative @ID returns no row.
                return

                @" SELECT  Property " +
                @" from Conf_ObjectProperty " +
                @" WHERE  ID=@ID ";
            }
        }

        /// <summary>
        /// Получает символическое значение запроса SQL для удаления набора значений по идентификаторам сессии, типа объекта, свойства объекта и объекта.
        /// </summary>
        public static String RemovePropertyValue {
            get {
                // The property ID is resolved from its name first. If no property has that name,
                // @ObjectPropertyID stays NULL and the delete matches nothing. If several rows
                // share the name, only one of their IDs is used.
                return


                @" DECLARE @ObjectPropertyID   int;" +
                @" SELECT @ObjectPropertyID =  conf_ObjectProperty.ID FROM Conf_ObjectProperty " +
                @" WHERE conf_ObjectProperty.Property = @ObjectProperty;" +

                @" DELETE FROM [conf_PropertyValue]" +
                @" WHERE [SessionID] = @SessionID" +
                @" AND [ObjectType] = @ObjectType" +
                @" AND [ObjectPropertyID] = @ObjectPropertyID" +
                @" AND [ObjectGUID] = @ObjectGUID ";
            }
        }

        /// <summary>
        /// Получает символическое значение запроса SQL для добавления или изменения набора значений с идентификаторами объекта, сессии, типа объекта, свойства объекта, значения и старого значения.
        /// </summary>
        public static String AddOrUpdatePropertyValue {
            get {
                // If @ObjectProperty is not yet in Conf_ObjectProperty, @ObjectPropertyID stays
                // NULL and the insert fails on the NOT NULL column, so the property row must exist
                // first. This statement always inserts: the table has no key, so repeating it for
                // the same session, object and property stores two rows.
                return

                @" DECLARE @ObjectPropertyID   int;" +

                @" SELECT @ObjectPropertyID =  conf_ObjectProperty.ID FROM Conf_ObjectProperty " +
                @" WHERE conf_ObjectProperty.Property = @ObjectProperty;" +

                @" INSERT INTO [conf_PropertyValue]([ObjectGUID],[Value],[BeforeValue],[ObjectPropertyID]," +
                @"	[SessionID],[ObjectType])         VALUES (" +
                @" @ObjectGUID ," +
                @" @NewValue, " +
                @" @OldValue," +
                @" @ObjectPropertyID," +
                @" @SessionID ," +
                @" @ObjectType" +
                @" ) " ;
            }
        }


        /// <summary>
        /// Получает символическое значение запроса SQL для удаления объекта с отпределнными идентификатором, типом и сессией.
        /// </summary>
        public static String RemoveObject {
            get {
                // Only the Conf_Object row is removed. That object's Conf_PropertyValue rows for
                // the same session stay in place.
                return
                @" DELETE FROM [conf_object] " +
                @" WHERE [ObjectGUID] = @ObjectGUID" +
                @" AND [ObjectType] = @ObjectType" +
                @" AND [SessionID] = @SessionID";
            }
        }


        /// <summary>
        /// Получает символическое значение запроса SQL для добавления или обновления объекта с идентификатором, типом объекта, уровнем, именем и идентификатором сессии.
        /// </summary>
        public static String AddOrUpdateObject {
            get {
                // This is a plain insert into a table without a key, so the same object, type and
                // session can be added twice. @Level may be NULL because the column allows it.
                return
                @" INSERT INTO [conf_object] (ObjectGUID ,ObjectType ,[Level],[Name],[SessionID]) " +
                @" VALUES " +
                @" (@ObjectGUID ,@ObjectType,@Level,  @Name  ,@SessionID ) " +
                @" "    ;
            }
        }
    }
}
