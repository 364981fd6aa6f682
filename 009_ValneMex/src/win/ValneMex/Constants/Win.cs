/*
 * Numeric Win32 error codes and COM result values, kept as Int32 constants for comparison with
 * returned codes.
 */
using System;

namespace ValneMex.Constants {
    public class Win {
        public const Int32 ERROR_FILE_NOT_FOUND = 2;
        public const Int32 ERROR_FILE_TOO_LARGE = 223;
        public const Int32 ERROR_NOT_FOUND = 1168;
        public const Int32 ERROR_CANCELLED = 1223;

        public const Int32 S_OK = 0;
        public const Int32 MK_E_UNAVAILABLE = -2147221021;
        public const Int32 MK_E_SERVER_UNAVAILABLE = -2147023174;
    }
}
