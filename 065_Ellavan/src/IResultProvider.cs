/// <summary>
/// Produces the access token used for impersonation, or null when none can be had.
/// </summary>
internal interface IResultProvider
{
    AccessToken GetResult();
}
