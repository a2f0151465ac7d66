/// <summary>
/// Counter setting that registers its own ConsoleTreePrinter with the base and reports that
/// printer's count.
/// </summary>
internal class CounterSetting : CounterBase
{
    private readonly ConsoleTreePrinter treePrinter = new ConsoleTreePrinter();

    public CounterSetting(string name, string description)
        : base(name, description)
    {
        base.Register(treePrinter);
    }

    public override int GetCount()
    {
        return treePrinter.GetCount();
    }
}
