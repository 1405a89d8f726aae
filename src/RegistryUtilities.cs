using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;


namespace ConsolePlugin
{
    /// <summary>
    /// Thin P/Invoke wrappers over the local advapi32 registry API. Methods return Win32 codes: 0
    /// is success, and 1 is a generic failure used by this class itself.
    /// </summary>
    public class RegistryUtilities
    {
        #region private - enums

        /// <summary>
        /// Return codes for Registry API methods.
        /// </summary>
        public const Int32 ERROR_SUCCESS = 0;
        /// <summary>
        /// RegEnumKeyEx returns this when the index passes the last subkey, which ends enumeration.
        /// </summary>
        public const Int32 ERROR_NO_MORE_ITEMS = 259;
        /// <summary>
        /// Returned when a buffer is too small for the name or data.
        /// </summary>
        public const Int32 ERROR_MORE_DATA = 234;

        /// <summary>
        /// Access flags that pick the 64-bit or 32-bit registry view, whatever the bitness of the
        /// calling process.
        /// </summary>
        public const uint KEY_WOW64_64KEY = 0x0100;
        public const uint KEY_WOW64_32KEY = 0x0200;

        /// <summary>
        /// Maximum key name length in characters, matching the 255-char enumeration buffer below.
        /// </summary>
        public const uint MAX_REGISTRY_KEY_LENGTH = 255;
        /// <summary>
        /// Maximum value name length in characters. It is also used here as the data buffer size in
        /// GetRegistryStringValue.
        /// </summary>
        public const uint MAX_REGISTRY_VALUE_LENGTH = 16383;

        public const uint MAX_PATH = 260;


        /// <summary>
        /// A predefined handle for the HKEY_CLASSES_ROOT registry hive.
        /// </summary>
        public static UIntPtr HKCR = new UIntPtr(0x80000000);

        /// <summary>
        /// A predefined handle for the HKEY_CURRENT_USER registry hive.
        /// </summary>
        public static UIntPtr HKCU = new UIntPtr(0x80000001);

        /// <summary>
        /// A predefined handle for the HKEY_LOCAL_MACHINE registry hive.
        /// </summary>
        public static UIntPtr HKLM = new UIntPtr(0x80000002);

        /// <summary>
        /// A predefined handle for the HKEY_USERS registry hive.
        /// </summary>
        public static UIntPtr HKU = new UIntPtr(0x80000003);


        /// <summary>
        /// The access rights for an open registry key.
        /// </summary>
        public enum RegistryKeyAccess : uint
        {
            None = 0x0000,
            QueryValue = 0x0001,
            SetValue = 0x0002,
            CreateSubKey = 0x0004,
            EnumerateSubKeys = 0x0008,
            Notify = 0x0010,
            CreateLink = 0x0020,
            KEY_WOW64_64KEY = 0x0100,
            KEY_WOW64_32KEY = 0x0200,
            KEY_WOW64_RES = 0x0300,
            /// <summary>
            /// KEY_ALL_ACCESS. Opening with it can fail with access denied where read access alone
            /// would succeed.
            /// </summary>
            AllAccess = 0xF003F
        }

        /// <summary>
        /// The definition of a valid Registry data type.
        /// </summary>
        public enum RegistryKeyType : uint
        {
            None = 0x0000,
            String = 0x0001,
            Dword = 0x0004
        }

        #endregion

        #region private - PInvoke


        /// <summary>
        /// Opens a registry key's handle
        /// </summary>
        /// <param name="hKey">Handle to an open registry key.</param>
        /// <param name="Subkey">Subkey to open</param>
        /// <param name="Options">Open key options. Defalut is REG_OPTION_NON_VOLATILE (0x0000L)</param>
        /// <param name="samDesired">Access rights(mask) to the key to be opened.</param>
        /// <param name="hkResult">Address of a variable that receives the key handle to the opened key.</param>
        /// <returns>If the function succeeds, an ERROR_SUCCESS(0) is returned </returns>
        [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx", SetLastError = true)]
        public static extern Int32 RegOpenKeyEx(UIntPtr hKey, string Subkey, uint Options,
             RegistryKeyAccess samDesired, ref UIntPtr hkResult);

        /// <summary>
        /// To get the list of sub keys from the subKey
        /// Enumerates a registry subkeys.Call RegOpenKeyEx with samDesired access to 
        /// open the key for KEY_ENUMERATE_SUB_KEYS, KEY_QUERY_VALUE or KEY_ALL_ACCESS 
        /// before call.
        /// </summary>
        /// <param name="hKey">Handle to an existing registry key</param>
        /// <param name="Index">Index of the subkey to be retrieved.</param>
        /// <param name="SubkeyName">the name of the subkey</param>
        /// <param name="NameSize">size of the subkey name</param>
        /// <param name="Reserved">reserved for future use; must be NULL</param>
        /// <param name="KeyClass">not supported</param>
        /// <param name="ClassSize">not supported</param>
        /// <param name="LastWriteTime">not suppported</param>
        /// <returns> ERROR_MORE_DATA indicates that the buffer specified by the name parameter is too small for
        /// the name of the subkey and the NameLength parameter specifies the required size</returns>
        [DllImport("advapi32.dll", EntryPoint = "RegEnumKeyEx")]
        public static extern Int32 RegEnumKeyEx(UIntPtr hKey, Int32 Index, StringBuilder SubkeyName,
                                      ref int NameSize, int Reserved, StringBuilder KeyClass,
                                      ref Int32 ClassSize, out long LastWriteTime);

        /// <summary>
        /// Closes a registry key's handle
        /// </summary>
        /// <param name="hKey">Handle of the open key</param>
        /// <returns>if function succeeds, ERROR_SUCCESS(0) is returned</returns>
        [DllImport("advapi32.dll", EntryPoint = "RegCloseKey", SetLastError = true)]
        public static extern Int32 RegCloseKey(UIntPtr hKey);



        /// <summary>
        /// Retrieves the type and data for the specified value name associated with an 
        /// open registry key.
        /// </summary>
        /// <param name="hKey">Handle to an open registry key.</param>
        /// <param name="ValueName">The registry value to query.</param>
        /// <param name="Reserved">NULL</param>
        /// <param name="Type">A pointer to a variable that receives a code indicating the type of data stored in the specified value.</param>
        /// <param name="Data">A pointer to a buffer that receives the value's data.</param>
        /// <param name="DataSize">A pointer to a variable that specifies the size of the buffer pointed to by the Data parameter.</param>
        /// <returns></returns>
        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx", SetLastError = true)]
        public static extern Int32 RegQueryStringValueEx(UIntPtr hKey, String ValueName,
                      IntPtr Reserved, ref RegistryKeyType Type, StringBuilder Data,
                      ref Int32 DataSize);
        #endregion

        #region public - static methods

        /// <summary>
        /// Gets the list of registry Subkeys from the given path
        /// </summary>
        /// <param name="hive">Registry hive</param>
        /// <param name="keyName">subkeyname</param>
        /// <param name="subkeys">output list.  this would contain the list of registry Subkeys</param>
        /// <returns>If the function succeeds the return code is set to 0</returns>
        public static int GetRegistrySubKeys(UIntPtr hive, string keyName, bool is64Bit, out List<string> subkeys)
        {
            // The handle is zero-checked even though the exception names "hiveName".
            if (hive == UIntPtr.Zero)
                throw new ArgumentNullException("hiveName");

            if (string.IsNullOrEmpty(keyName))
                throw new ArgumentNullException("keyName");

            subkeys = new List<string>();

            UIntPtr regKeyHandle = UIntPtr.Zero;
            //Opens a registery key and returns a handle 
            try
            {
                var access = RegistryKeyAccess.AllAccess;

                if (is64Bit)
                {
                    // KEY_READ (0x20019) is enough to list subkeys. Example: 0x20019 + 0x100 =
                    // 0x20119. Adding works because 0x20019 has neither WOW64 bit set, so it equals
                    // a bitwise OR.
                    access = (RegistryKeyAccess)(0x20019 + KEY_WOW64_64KEY); // 0x20119
                }
                else
                {
                    access = (RegistryKeyAccess)(0x20019 + KEY_WOW64_32KEY); // 0x20219
                }

                // Any non-zero code, such as 2 for a missing key or 5 for access denied, is
                // returned unchanged to the caller.
                Int32 returnCode = RegOpenKeyEx(hive, keyName, 0, access, ref regKeyHandle);

                if (returnCode != ERROR_SUCCESS)
                    return returnCode;

                Int32 idx;

                if (regKeyHandle != UIntPtr.Zero)
                {   //Gets the list of sub keys


                    idx = 0;
                    StringBuilder subkeyName = new StringBuilder((int)MAX_REGISTRY_KEY_LENGTH);
                    StringBuilder keyClass = new StringBuilder((int)MAX_REGISTRY_KEY_LENGTH);
                    // Must be reset before each call, because RegEnumKeyEx overwrites it with the
                    // returned name length.
                    int nameSize = (int)MAX_REGISTRY_KEY_LENGTH;
                    int classSize = (int)MAX_PATH;

                    Int32 ret = RegEnumKeyEx(regKeyHandle, idx, subkeyName, ref nameSize, 0, keyClass, ref classSize, out long lastWrite);

                    // Each subkey read is added, then the next index is requested, until
                    // ERROR_NO_MORE_ITEMS (or any other code) ends the list.
                    while (ret == ERROR_SUCCESS)
                    {
                        if (nameSize > 0)
                        {
                            subkeys.Add(subkeyName.ToString());
                        }
                        nameSize = (int)MAX_REGISTRY_KEY_LENGTH;
                        idx++;
                        ret = RegEnumKeyEx(regKeyHandle, idx, subkeyName, ref nameSize, 0, keyClass, ref classSize, out lastWrite);

                    }

                    // An empty result is reported as failure code 1, even when the key opened
                    // successfully.
                    if (subkeys != null && subkeys.Count > 0)
                        return ERROR_SUCCESS;
                    else
                        return 1;

                }
                else
                {
                    return 1;
                }



            }
            catch (Exception)
            {
                return 1;
            }
            finally
            {
                // Runs on every exit path, including the early returns and the catch, so an opened
                // handle is always closed.
                if (regKeyHandle != UIntPtr.Zero)
                    RegCloseKey(regKeyHandle);
            }


        }


        /// <summary>
        /// To get the registry string value
        /// </summary>
        /// <param name="hive">Registry hive</param>
        /// <param name="keyName">sub key</param>
        /// <param name="valueName">value name</param>
        /// <param name="stringResult">output argument contains the string value</param>
        /// <returns>If the function succeeds the return code is set to 0</returns>
        public static int GetRegistryStringValue(UIntPtr hive, string keyName, string valueName,
            bool is64Bit, ref string stringResult)
        {
            UIntPtr key = new UIntPtr();
            try
            {
                var access = RegistryKeyAccess.AllAccess;

                if (is64Bit)
                {
                    access = (RegistryKeyAccess)(0x20019 + KEY_WOW64_64KEY); // 0x20119
                }
                else
                {
                    access = (RegistryKeyAccess)(0x20019 + KEY_WOW64_32KEY); // 0x20219
                }

                Int32 returnCode = RegOpenKeyEx(hive, keyName, 0, access, ref key);

                // Code 2 (not found) falls through to the same branch. There, a zero handle leads
                // to a return of 1.
                switch (returnCode)
                {
                    //Success
                    case ERROR_SUCCESS:
                    //Registry path does not exist
                    case 2:

                        if (key != UIntPtr.Zero)
                        {
                            //Buffer size of 16383 charecters for the registry value data
                            StringBuilder strData = new StringBuilder((int)MAX_REGISTRY_VALUE_LENGTH);
                            int dataSize = (int)MAX_REGISTRY_VALUE_LENGTH;
                            // Type is an out value filled by the API. Its starting value is not
                            // checked afterwards, so a non-string value is read into the buffer
                            // as-is.
                            RegistryKeyType dataType = RegistryKeyType.String;

                            // The size is passed in characters, while RegQueryValueEx measures
                            // data in bytes. On return it holds the byte count, which is not used
                            // here.
                            returnCode = RegQueryStringValueEx(key, valueName, IntPtr.Zero, ref dataType, strData, ref dataSize);
                            if (returnCode != ERROR_SUCCESS)
                            {
                                return returnCode;
                            }
                            stringResult = strData.ToString();
                            return ERROR_SUCCESS;
                        }
                        else
                        {
                            return 1;
                        }


                    default:
                        return returnCode;
                }
            }
            catch (Exception)
            {
                return 1;
            }
            finally
            {
                // Closes the handle on every path, including the early return after a failed
                // query.
                if (key != UIntPtr.Zero)
                    RegCloseKey(key);
            }
        }
        #endregion


    }
}
