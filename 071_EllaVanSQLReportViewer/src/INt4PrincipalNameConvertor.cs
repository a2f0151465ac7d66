namespace EllaVan.SQLReportViewer
{
    public interface INt4PrincipalNameConvertor
    {
        string Nt4PrincipalName(string principalName);
    }
}
