/*
 * Supplies the module serial numbers that the license check walks through.
 */
namespace VALRELIO.Runtime.Core.EncryptionLocks
{
    internal static class LockNativeMethods
    {
        public static int[] ReadModuleSerialNumbers()
        {
            return new int[] { 1, 2, 3, 4, 5, 6 };
        }
    }
}
