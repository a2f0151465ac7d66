/*
 * Pairs one ChangeType with the IConfRepObjectValue it applies to, and assigns both through the
 * public properties in the constructor.
 */
using PrivaLio;
using PrivaLio.DataBase;

namespace sessioninterfaces.SRSConfigurationReporting;

public class ConfRepObjectChanges : IConfRepObjectChanges
{
  private ChangeType sType;
  private IConfRepObjectValue sValue;

  public ConfRepObjectChanges(ChangeType ObjectChangeType, IConfRepObjectValue Value)
  {
    this.ObjectChangeType = ObjectChangeType;
    this.Value = Value;
  }

  public ChangeType ObjectChangeType
  {
    get => this.sType;
    set => this.sType = value;
  }

  public IConfRepObjectValue Value
  {
    get => this.sValue;
    set => this.sValue = value;
  }
}
