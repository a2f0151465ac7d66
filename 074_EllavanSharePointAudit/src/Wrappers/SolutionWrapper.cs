/*
 * Wraps an SPSolution to read and write its property bag by name; reads return null when the
 * stored value is not a string.
 */
using Microsoft.SharePoint.Administration;
using Ellavan.Spa.Common;

namespace Ellavan.SharePoint.Audit.Wrappers
{
  internal class SolutionWrapper : WrapperTemplate<SPSolution>
  {
    public SolutionWrapper(SPSolution solution)
      : base(solution)
    {
      
    }

    public string GetProperty(string name)
    {
      return Get().Properties[name] as string;
    }

    public void SetProperty(string name, string value)
    {
      Get().Properties[name] = value;
    }
  }
}
