/*
 * Bridges a native configuration library to managed code. It reads and writes named int, bool,
 * string and string-list settings, answers two feature queries, builds auth query parameters, and
 * forwards change notifications. The constructor registers a managed callback with the native
 * observer and keeps the returned context pointer, which the other native calls pass back; Dispose
 * frees it. Change callbacks are marshalled into a string array and raised as OnUpdatedId on the
 * main-thread dispatcher. Read operations turn any non-zero native code or exception into a logged
 * empty Optional, and setters log failures instead of throwing.
 */
using System;
using WeldeLio;
using ChromeHostManager;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;
using ConfigNamespace;
using System.Windows.Threading;

namespace WeldeLio
{
    public class ConfigObserverLib : IConfigObserverLib
    {
        /// <summary>
        /// The delegate is held in a field so it is not garbage-collected while native code still
        /// holds the callback pointer. Without this reference, a later callback could call into a
        /// collected delegate.
        /// </summary>
        private ConfigObserverLibNative.CallbackDelegate configChangedCallback;
        /// <summary>
        /// If initialisation throws, the error is only logged and this field keeps its default
        /// value, which later calls still pass to native code.
        /// </summary>
        private IntPtr context;

        private Dispatcher MainThreadDispatcher { get; }

        public event UpdatedId OnUpdatedId;
        
        private void RaiseConfigUpdatedEvent(IEnumerable<String> ids)
        {
            // Subscribers run on the main thread, whichever thread the native callback arrived on;
            // the ids array is handed over as is.
            MainThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                OnUpdatedId?.Invoke(ids);
            }));
        }
        

        public static IConfigObserverLib Load(Dispatcher mainThreadDispatcher)
        {
            try
            {
                return new ConfigObserverLib(mainThreadDispatcher);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private ConfigObserverLib(Dispatcher mainThreadDispatcher)
        {
            this.MainThreadDispatcher = mainThreadDispatcher;

            // The delegate is assigned before the native call, so the instance native code
            // receives is the same one kept alive by the field.
            configChangedCallback = OnConfigChanged;

            try
            {
                context = ConfigObserverLibNative.InitialiseConfigurationObserver(configChangedCallback);
            }
            catch (Exception e)
            {
                Utils.LogUtils.LogError($"Failed to initialise a config observer from ConfigObserverLib.dll", e);
            }
        }

        private void OnConfigChanged(IntPtr idsPtr, int arrayLength)
        {
            try
            {
                // Change ids are read as ANSI strings, unlike the UTF-16 values returned by the
                // string getters. Exceptions are logged here so none escape back into the native
                // caller.
                String[] ids = MarshalStringArray(idsPtr, arrayLength, CharSet.Narrow);
                this.RaiseConfigUpdatedEvent(ids);
            }
            catch (Exception e)
            {
                Utils.LogUtils.LogError($"Failed to Marshal the list of updated configs from IntPtr to List<String>", e);
            }
        }

        public void Dispose()
        {
            try
            {
                ConfigObserverLibNative.FreeConfigurationObserver(context);
            }
            catch (Exception e)
            {
                Utils.LogUtils.LogError($"Failed to free the config observer instance from ConfigObserverLib.dll", e);
            }
        }


        private enum CharSet
        {
            Narrow,
            Wide
        };

        /// <summary>
        /// Copies arrayLength pointers from the native array, then converts each one to a managed
        /// string in the chosen encoding. Example: a length of 2 copies two IntPtr values and
        /// returns a two-element array, and a length of 0 returns an empty array. A null element
        /// pointer yields a null string.
        /// </summary>
        private String[] MarshalStringArray(IntPtr stringArrayPtr, int arrayLength, CharSet charSet)
        {
            IntPtr[] stringPtrs = new IntPtr[arrayLength];
            Marshal.Copy(stringArrayPtr, stringPtrs, 0, arrayLength);

            String[] result = new String[arrayLength];
            for (int i = 0; i < arrayLength; i++)
            {
                switch (charSet)
                {
                    case CharSet.Narrow:
                        result[i] = Marshal.PtrToStringAnsi(stringPtrs[i]);
                        break;
                    case CharSet.Wide:
                        result[i] = Marshal.PtrToStringUni(stringPtrs[i]);
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Any exception from the supplied getter becomes a logged None, including those thrown for
        /// non-zero native codes. Callers therefore see only a value or absence, never an
        /// exception.
        /// </summary>
        private Utils.Optional<T> TryGetProperty<T>(Func<Utils.Optional<T>> getProperty, String name)
        {
            try
            {
                return getProperty();
            }
            catch (Exception e)
            {
                Utils.LogUtils.LogError($"Failed to get property: {name}", e);
                return Utils.Optional<T>.None();
            }
        }

        // Getters
        public Utils.Optional<int> GetIntProperty(String name)
        {
            return TryGetProperty<int>(() =>
            {
                int result;
                // Zero means success. Any other code is turned into an exception so that
                // TryGetProperty logs it with the code and returns None.
                int ret = ConfigObserverLibNative.COL_GetIntConfig(this.context, name, out result);

                if (ret != 0)
                {
                    throw new Exception($"Call into COL_GetIntConfig returned non-zero error code {ret}");
                }

                return result;
            }, name);
        }

        /// <summary>
        /// Converts the bool value passed as an integer from the native lib into a .NET bool
        /// </summary>
        /// <param name="value_as_int"></param>
        /// <returns></returns>
        private bool ConvertBool(int value_as_int)
        {
            // Any non-zero value counts as true, not only 1.
            return value_as_int != 0;
        }

        /// <summary>
        /// Converts from .NET bool to an nbl bool
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private int ConvertBool(bool value)
        {
            // True is sent as 1 and false as 0.
            return value ? 1 : 0;
        }

        public Utils.Optional<bool> GetBoolProperty(String name)
        {
            return TryGetProperty<bool>(() =>
            {
                int result;
                int ret = ConfigObserverLibNative.COL_GetBoolConfig(this.context, name, out result);
                if (ret != 0)
                {
                    throw new Exception($"Call into COL_GetBoolConfig returned non-zero error code {ret}");
                }

                return (ConvertBool(result));
            }, name);
        }

        public Utils.Optional<String> GetStringProperty(String name)
        {
            return TryGetProperty<String>(() =>
            {
                IntPtr allocatedStr = IntPtr.Zero;
                try
                {
                    IntPtr outputValue;
                    // The native call returns two pointers: the string to read and a separate
                    // allocation to release. The finally frees the allocation whether the call
                    // succeeds, returns an error or throws.
                    int ret = ConfigObserverLibNative.COL_GetStringConfig(context, name, out outputValue, out allocatedStr);

                    if (ret != 0)
                    {
                        throw new Exception($"Call into COL_GetStringConfig returned non-zero error code {ret}");
                    }

                    // The string is copied into managed memory up to the first null character
                    // before the finally releases the native buffer.
                    return Marshal.PtrToStringUni(outputValue);
                }
                finally
                {
                    if (allocatedStr != IntPtr.Zero)
                    {
                        ConfigObserverLibNative.COL_FreeAllocatedMemory(allocatedStr);
                    }
                }
            }, name);
        }

        public Utils.Optional<String[]> GetStringListProperty(String name)
        {
            return TryGetProperty<String[]>(() =>
            {
                IntPtr allocatedArray = IntPtr.Zero;
                try
                {
                    IntPtr stringArrayPtr;
                    int arrayLength;
                    int ret = ConfigObserverLibNative.COL_GetStringListConfig(context, name,
                        out stringArrayPtr, out arrayLength, out allocatedArray);
                    if (ret != 0)
                    {
                        throw new Exception($"Call into COL_GetStringListConfig returned non-zero error code {ret}");
                    }

                    // A zero length yields an empty array rather than None, so an empty list stays
                    // distinguishable from a failed read.
                    if (arrayLength == 0)
                    {
                        // this represents an empty string list
                        // for this messaging protocol, we'll just return a zero length array, instead of a null array
                        return new string[0];
                    }

                    // List elements are read as UTF-16, unlike the ANSI ids from change callbacks.
                    return MarshalStringArray(stringArrayPtr, arrayLength, CharSet.Wide);
                }
                finally
                {
                    // This is safe to free after marshalling because the managed strings are
                    // copies.
                    if (allocatedArray != IntPtr.Zero)
                    {
                        ConfigObserverLibNative.COL_FreeAllocatedMemory(allocatedArray);
                    }
                }
            }, name);
        }

        // Setters
        private void TrySetProperty(Action setProperty, String name)
        {
            try
            {
                // Failures are logged and swallowed, so callers of the setters get no error
                // signal.
                setProperty();
            }
            catch (Exception e)
            {
                Utils.LogUtils.LogError($"Failed to set property: {name}", e);
            }
        }

        public void SetStringListProperty(string name, string[] value)
        {
            TrySetProperty(() =>
            {
                // A null array throws on value.Length inside the lambda, and TrySetProperty logs
                // that exception instead of propagating it.
                ConfigObserverLibNative.COL_SetStringListConfig(context, name, value, value.Length);
            }, name);

        }

        public void AddToStringListProperty(String name, string value)
        {
            // Read, append, then write. Example: ["a","b"] plus "c" writes ["a","b","c"], and no
            // duplicate check is made, so adding "a" gives ["a","b","a"]. If the read returns
            // None, a one-element list holding only value is written instead.
            this.SetStringListProperty(name,
                this.GetStringListProperty(name)
                    .Map(pv =>
                    {
                        var res = new String[pv.Length + 1];
                        pv.CopyTo(res, 0);
                        res[pv.Length] = value;
                        return res;
                    })
                    .GetValueOr(new String[] {value})
            );
        }

        public void RemoveFromStringListProperty(String name, String strToRemove)
        {
            // A failed read is treated as an empty list, so the Contains check fails and nothing
            // is written.
            List<String> currArray =
                this.GetStringListProperty(name).GetValueOr(new String[0]).ToList();

            if (currArray.Contains(strToRemove))
            {
                // Every occurrence is removed, not just the first: ["a","b","a"] minus "a" writes
                // ["b"]. The Contains check above skips the write when there is nothing to remove.
                currArray.RemoveAll(str => str == strToRemove);
                this.SetStringListProperty(name, currArray.ToArray());
            }
        }


        public void SetStringProperty(string name, string value)
        {
            TrySetProperty(() =>
            {
                ConfigObserverLibNative.COL_SetStringConfig(context, name, value);
            }, name);
        }

        public void SetBoolProperty(String name, bool value)
        {
            TrySetProperty(() =>
            {
                ConfigObserverLibNative.COL_SetBoolConfig(context, name, ConvertBool(value));
            }, name);
        }

        // IsBralaraEnabled returns an Optional bool, rather than a bool, so we need a separate function for it
        // We cannot simply convert Optional bool to bool when we retrieve its value, because doing so will lead to 
        // a crash if the underlying bool does not have a value. 
        public Utils.Optional<bool> IsBralaraEnabled(bool ignoreTemplate = false)
        {
            try
            {
                int result;
                // ignoreTemplate is passed to native code as 1 or 0.
                int ret = ConfigObserverLibNative.COL_IsBralaraEnabled(this.context, ConvertBool(ignoreTemplate), out result);

                if (ret != 0)
                {
                    throw new Exception($"Call into COL_IsBralaraEnabled returned non-zero error code {ret}");
                }

                return ConvertBool(result);
            }
            catch (Exception e)
            {
                Utils.LogUtils.LogError($"Failed to call COL_IsBralaraEnabled", e);
                return Utils.Optional<bool>.None();
            }
        }

        // StartedBySecureBrowser returns an Optional bool, rather than a bool, so we need a separate function for it
        // We cannot simply convert Optional bool to bool when we retrieve its value, because doing so will lead to 
        // a crash if the underlying bool does not have a value. 
        public Utils.Optional<bool> StartedBySecureBrowser()
        {
            try
            {
                int result;
                // This follows the same pattern as the getters: a non-zero code is thrown, then
                // logged and returned as None by the catch below.
                int ret = ConfigObserverLibNative.COL_HelperStartedBySecureBrowser(this.context, out result);
                if (ret != 0)
                {
                    throw new Exception($"Call into COL_HelperStartedBySecureBrowser returned non-zero error code {ret}");
                }

                // Any non-zero result is reported as true.
                return ConvertBool(result);
            }
            catch (Exception e)
            {
                Utils.LogUtils.LogError($"Failed to call COL_HelperStartedBySecureBrowser", e);
                return Utils.Optional<bool>.None();
            }
        }

        public Utils.Optional<String> GenerateThreatCloudAuthQueryParams()
        {
            // Declared outside the try so the finally can free it whether the call succeeds,
            // returns an error code or throws.
            IntPtr outStrAlloc = IntPtr.Zero;
            try
            {
                IntPtr retStr;
                int ret = ConfigObserverLibNative.COL_GenerateThreatCloudAuthQueryParams(this.context, out retStr, out outStrAlloc);
                if (ret != 0)
                {
                    throw new Exception($"Call into COL_GenerateThreatCloudAuthQueryParams non-zero error code {ret}");
                }

                // The string is copied before the finally frees the native allocation.
                return Marshal.PtrToStringUni(retStr);
            }
            catch (Exception e)
            {
                Utils.LogUtils.LogError($"Failed to call COL_GenerateThreatCloudAuthQueryParams", e);
                return Utils.Optional<String>.None();
            }
            finally
            {
                if (outStrAlloc != IntPtr.Zero)
                {
                    ConfigObserverLibNative.COL_FreeAllocatedMemory(outStrAlloc);
                }
            }
            
        }
    }
}
