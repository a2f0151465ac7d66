/// <summary>
/// Five RootDSE values read together: the default naming context, the domain and forest
/// functionality levels, the DNS host name and the root domain naming context.
/// </summary>
internal sealed class SettingsHolder
{
    private string _first;
    private string _second;
    private string _third;
    private string _fourth;
    private string _fifth;

    public string GetFirstValue() => _first;

    public void SetFirstValue(string value) => _first = value;

    public string GetSecondValue() => _second;

    public void SetSecondValue(string value) => _second = value;

    public string GetThirdValue() => _third;

    public void SetThirdValue(string value) => _third = value;

    public string GetFourthValue() => _fourth;

    public void SetFourthValue(string value) => _fourth = value;

    public string GetFifthValue() => _fifth;

    public void SetFifthValue(string value) => _fifth = value;
}
