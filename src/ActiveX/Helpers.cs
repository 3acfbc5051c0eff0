/*
 * Bridges managed objects and the hosting page's script objects. Objects reach the page as integer
 * handles from AllocHandle, which are kept in a shared locked set. CastHandle turns a number back
 * into its object only while that number is in the set, and FreeHandle removes it and frees the
 * handle. Script callbacks, promises and arrays arrive as late-bound objects that the Cast methods
 * wrap with reflection's InvokeMember.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace VALMEBEX.LiveSwitch.ActiveX
{
    internal class Helpers {
        // The handles the plug-in has given out and not yet freed; a page can hand back only these.
        private static readonly HashSet<int> _Handles = new HashSet<int>();

        /// <summary>
        /// The set keeps the handle's pointer value as an int, which is the number the page later
        /// passes back.
        /// </summary>
        public static GCHandle AllocHandle(object target) {
            var handle = GCHandle.Alloc(target);
            lock (_Handles) {
                _Handles.Add((int)GCHandle.ToIntPtr(handle));
            }
            return handle;
        }
        public static void FreeHandle(GCHandle handle) {
            lock (_Handles) {
                // Only a handle that is still in the set is freed, so a repeated or unknown
                // FreeHandle does nothing.
                if (handle.IsAllocated && _Handles.Remove((int)GCHandle.ToIntPtr(handle))) {
                    handle.Free();
                }
            }
        }
        public static T CastHandle<T>(int handle) where T : class {
            T target = null;
            lock (_Handles) {
                if (_Handles.Contains(handle)) {
                    target = GCHandle.FromIntPtr(new IntPtr(handle)).Target as T;
                }
            }
            // Null here covers both a number that is not in the set and a live handle whose target
            // is not a T.
            if (target == null) {
                throw new ArgumentException(string.Format("{0} is not the handle of a {1}.", handle, typeof(T).Name));
            }
            return target;
        }
        /// <summary>
        /// Resolving calls the script object's resolve member with the value, and rejecting calls
        /// its reject member with only the exception's Message.
        /// </summary>
        public static Promise<T> CastJavascriptPromise<T>(object callback) where T : class {
            var promise = new Promise<T>();
            promise.Then(
                new Action1<T>(a => { callback.GetType().InvokeMember("resolve", BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, callback, new object[] { a }); return; }),
                new Action1<Exception>((Exception ex) => { callback.GetType().InvokeMember("reject", BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, callback, new object[] { ex.Message }); return;
                })
            );
            return promise;
        }
        public static Action0 CastJavascriptFunction(object callback) {
            // An empty member name makes InvokeMember call the object's default member, so the
            // script function itself runs; the overloads below only add arguments.
            return delegate { callback.GetType().InvokeMember(string.Empty, BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, callback, new object[] { }); return;
            };
        }
        public static Action1<T> CastJavascriptFunction<T>(object callback) {
            return (arg) => { callback.GetType().InvokeMember(string.Empty, BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, callback, new object[] { arg }); return;
            };
        }
        public static Action2<T1, T2> CastJavascriptFunction<T1, T2>(object callback) {
            return delegate (T1 arg1, T2 arg2) { callback.GetType().InvokeMember(string.Empty, BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, callback, new object[] { arg1, arg2}); return;
            };
        }
        public static Action3<T1, T2, T3> CastJavascriptFunction<T1, T2, T3>(object callback) {
            return delegate (T1 arg1, T2 arg2, T3 arg3) { callback.GetType().InvokeMember(string.Empty, BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, callback, new object[] { arg1, arg2, arg3}); return;
            };
        }
        public static T[] CastJavascriptArray<T>(object array) {
            // Elements are read as properties named by their index, so length 3 reads "0", "1" and
            // "2", and each element is cast to T.
            var count = (int)array.GetType().InvokeMember("length", BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty, null, array, new object[] { });
            var result = new T[count];
            for (var i = 0; i < count; i++) {
                result[i] = (T)array.GetType().InvokeMember(i.ToString(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty, null, array, new object[] { });
            }
            return result;
        }
    }
}
