#nullable disable
using System.CodeDom.Compiler;

namespace Ellavan.UAVR.Common.EventLog
{
    [GeneratedCode("PInvoke", "1.0")]
    public static class NativeConstants
    {
        public const int CATEGORY_GENERAL = 1;

        public const int START_SERVICE_SUCCESS = 1001;

        public const int STOP_SERVICE_SUCCESS = 1002;

        public const int COMMON_WARNING = 2001;

        public const int COMMON_ERROR = 2002;

        public const int COMMON_WARNING_WITHOUT_MO = 2005;

        public const int COMMON_WARNING_WITHOUT_ITEM = 2006;

        public const int COMMON_ERROR_WITHOUT_ITEM = 2007;

        public const int COMMON_WARNING_WITHOUT_TARGET = 2008;

        public const int COMMON_ERROR_WITHOUT_TARGET = 2009;
    }
}
