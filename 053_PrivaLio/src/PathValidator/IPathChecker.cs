using System.Windows.Forms;

namespace PrivaLio.PathValidator
{
    /// <summary>
    /// Checks a path typed into a control; false when it holds a forbidden character.
    /// </summary>
    public interface IPathChecker
    {
        bool CheckPath(Control ctrl, string path);
    }
}
