/*
 * Data types a parameter value can have: boolean, date-time, float, integer or string.
 */
namespace EllaVan.ChangeReporterConfigurator
{
    public enum ParameterDataType
    {
        Boolean,
        DateTime,
        Float,
        Integer,
        String
    }
}
