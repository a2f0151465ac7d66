using System.ComponentModel;
using System.Windows.Input;
using Ellavan.ALE.ViewModels.Common;
using Ellavan.ALE.ViewModels.Common.Commands;
using Ellavan.ALE.Infrastructure.API.Services;

/// <summary>
/// Base for agreement pages; subclasses supply the document, texts, skip visibility and the accept
/// action, while skip does nothing unless overridden.
/// </summary>
internal abstract class EulaViewModelBase : ViewModelBase
{
    private readonly ICommand goToLinkCommand;

    private readonly RaisableCommand acceptCommand;

    private readonly RaisableCommand skipCommand;

    protected EulaViewModelBase(
        IUserInteraction userInteraction
        )
    {
        // The link text is passed unchanged to IUserInteraction.GoToLink.
        this.goToLinkCommand = new RelayCommand<string>(userInteraction.GoToLink);
        this.acceptCommand = new RelayCommand(OnAccept);
        this.skipCommand = new RelayCommand(OnSkip);
    }

    /// <summary>
    /// Документ
    /// </summary>
    public abstract string RtfFileName
    {
        get;
    }

    /// <summary>
    /// Возвращает заголовок текущей страницы мастера.
    /// </summary>
    public abstract string Title
    {
        get;
    }

    /// <summary>
    /// Возвращает краткое описание страницы мастера.
    /// </summary>
    public abstract string Description
    {
        get;
    }

    /// <summary>
    /// Возвращает признак видимости кнопки "Пропустить"
    /// </summary>
    public abstract bool IsSkipVisible
    {
        get;
    }
    /// <summary>
    /// Gets the go to link command.
    /// </summary>
    /// <value>The go to link command.</value>
    public ICommand GoToLinkCommand
    {
        get { return goToLinkCommand; }
    }

    /// <summary>
    /// Gets the accept command.
    /// </summary>
    public RaisableCommand AcceptCommand
    {
        get { return acceptCommand; }
    }

    /// <summary>
    /// Gets the skip command.
    /// </summary>
    public RaisableCommand SkipCommand
    {
        get { return skipCommand; }
    }
    /// <summary>
    /// Реализация подтверждения
    /// </summary>
    protected abstract void OnAccept();

    /// <summary>
    /// Реализация пропуска
    /// </summary>
    protected virtual void OnSkip()
    {
    }
}
