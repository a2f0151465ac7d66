// Namespaces that files of this library import but take no type from; the libraries that
// filled them were not shipped with it.
namespace sessioninterfaces.Core
{
}

namespace EllavanCommon
{
}

namespace Ellavan.Common
{
}

namespace Ellavan.PELVEVO
{
}

namespace PrivaLio.Xml
{
}
