/*
 * Declares the input form's view model, which holds the admin credentials, the target user name
 * and the day range as text. It also has an examine command and state flags. Through
 * INotifyDataErrorInfo it reports validation errors per property.
 */
using System.ComponentModel;
using System.Windows.Input;

internal interface IUserInputViewModel : INotifyDataErrorInfo
{
    string AdminName { get; set; }

    string AdminPassword { get; set; }

    ICommand ExamineCommand { get; }
    
    string ExaminingDaysRange {get; set; }

    bool IsCurrentExaminer { get; set; }

    bool IsEnabled { get; }

    bool IsInputValidating { get; set; }

    string ServiceError { get; }

    string UserName { get; set; }
}
