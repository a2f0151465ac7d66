namespace sessioninterfaces
{
    /// <summary>
    /// Gives the object a controller that any caller can get or replace.
    /// </summary>
    public interface IControlable
    {
        object Controller { get; set; }

    }
}
