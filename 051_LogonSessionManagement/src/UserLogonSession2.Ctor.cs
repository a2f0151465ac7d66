/// <summary>
/// The half of UserLogonSession2 that was not shipped: the empty constructor the other half chains to.
/// </summary>
internal sealed partial class UserLogonSession2
{
  private UserLogonSession2()
  {
  }
}
