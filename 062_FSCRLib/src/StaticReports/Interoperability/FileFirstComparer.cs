/*
 * Orders FSObject items with FSObjectPathComparer, keying each file by its parent folder's path
 * and anything else by its own path, so a folder sorts next to the files it directly contains.
 * Ties on that key are broken by the full path when types match, or by type otherwise.
 */
using System.Collections.Generic;

using FSCRLib.UFunctions;

namespace FSCRLib.StaticReports.Interoperability
{
    internal class FileFirstComparer: IComparer<FSObject>
    {
        private static string GetPartIdentifier(FSObject o)
        {
            var s = o.ObjectPath;
            if (o.ObjectType == Properties.TechnicalResources.File)
            {
                s = FileInfoU.GetParent(s);
            }
            return s;
        }
        
        public int Compare(FSObject x, FSObject y)
        {
            // Example: folder C:\a and file C:\a\f.txt both get key C:\a and tie here.
            int retval = _comparer.Compare(GetPartIdentifier(x), GetPartIdentifier(y));
            
            if (retval == 0)
            {
                if (x.ObjectType == y.ObjectType)
                {
                    return _comparer.Compare(x.ObjectPath, y.ObjectPath);
                }
                
                // On a tie between different types, a non-file x sorts before y, and a file x
                // sorts after a non-file y.
                if (x.ObjectType != Properties.TechnicalResources.File)
                {
                    return -1;
                }
                
                return 1;
            }
            return retval;
        }
        
        private FSObjectPathComparer _comparer = new FSObjectPathComparer();
    }
}
