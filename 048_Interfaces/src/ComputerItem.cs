/// <summary>
/// Holds one name string as an IComputerItem, returned by both Name and ToString.
/// </summary>
internal sealed class ComputerItem : ComputerCollectionManagement.Interfaces.IComputerItem
{
   /// <summary>
   /// Public and writable, so changing it also changes what Name and ToString return.
   /// </summary>
   public string ItemName;

   public ComputerItem(string name)
   {
      ItemName = name;
   }

   public string Name
   {
      get { return ItemName; }
   }

   public override string ToString()
   {
      return Name;
   }
}
