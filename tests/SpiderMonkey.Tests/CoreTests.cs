/*
 * Exercises the pieces that work without a running engine: the runtime wrapper cache, pinned
 * objects, handle structs sharing one slot, the string and array custom marshalers, DLL mapping by
 * OS and word size, and JSVal encoding. Fixed pointers such as 0x1000 are only stored and read
 * back, never passed to the engine. The assembly attribute runs all tests one at a time, because
 * they share process-wide state such as the wrappers JSRuntime.Get caches.
 */
using System;
using System.Runtime.InteropServices;
using SpiderMonkey.CustomMarshalers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpiderMonkey.Tests
{
    /// <summary>
    /// The parts that need no engine.
    /// </summary>
    public class CoreTests
    {
        /// <summary>
        /// Sequential layout puts X at offset 0 and Y at offset 4, where the pinned test reads
        /// them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class Point
        {
            public int X;
            public int Y;
        }

        [Fact]
        public void CacheReturnsOneWrapperPerPointerUntilItIsDisposed()
        {
            // A wrapper that does not own its pointer makes no engine call on Dispose: with this
            // made-up pointer, one would crash.
            var pointer = new IntPtr(0x1000);
            var first = JSRuntime.Get(pointer);
            Assert.Same(first, JSRuntime.Get(pointer));
            Assert.Null(JSRuntime.Get(IntPtr.Zero));

            first.Dispose();
            Assert.True(first.IsDisposed);
            // Dispose dropped the cached wrapper, so the same pointer now yields a new one.
            var second = JSRuntime.Get(pointer);
            Assert.NotSame(first, second);
            Assert.Equal(pointer, second.NativeHandle);
            second.Dispose();
        }

        [Fact]
        public void PinnedObjectWritesThroughItsNativeHandle()
        {
            var point = new Point { X = 1, Y = 2 };
            using (var pinned = new PinnedObject<Point>(point))
            {
                // NativeHandle addresses point's own fields, so reading offset 4 gives Y, which is
                // 2.
                Assert.Equal(2, Marshal.ReadInt32(pinned.NativeHandle, 4));
                // Setting Target copies the new fields into the pinned object instead of replacing
                // it, so point stays the target and now holds 3 and 4.
                pinned.Target = new Point { X = 3, Y = 4 };
                Assert.Equal(3, Marshal.ReadInt32(pinned.NativeHandle));
                Assert.Same(point, pinned.Target);
                Assert.Equal(4, point.Y);
            }
        }

        [Fact]
        public void HandleStructsShareTheWrappersSlot()
        {
            using (var wrapper = new JSHandleWrapper())
            {
                // All three views read and write the wrapper's one slot, so each Set replaces what
                // the others see.
                var value = wrapper.As<JSMutableHandleValue>();
                var obj = wrapper.As<JSHandleObject>();
                var id = wrapper.As<JSHandleId>();
                Assert.False(value.IsEmpty);

                value.Set(JSVal.Create(7, null));
                Assert.Equal(7, value.Get(null).ToObject(null));

                // Overwrites the 7 stored through value; id then reads the same bits as pointer
                // 0x2000.
                obj.Set(new JSObject(new IntPtr(0x2000), null));
                var read = obj.Get(null);
                Assert.Equal(new IntPtr(0x2000), read.NativeHandle);
                // Get records on the returned object the handle it read from.
                Assert.False(read.JSHandle.IsEmpty);
                Assert.Equal(new IntPtr(0x2000), (IntPtr)id.Get(null));
            }
            // A default handle struct has no slot, and every Set on one throws
            // InvalidOperationException.
            Assert.True(default(JSHandleId).IsEmpty);
            Assert.Throws<InvalidOperationException>(() => default(JSHandleObject).Set(null));
            Assert.Throws<InvalidOperationException>(() => default(JSMutableHandleValue).Set(JSVal.Undefined));
            Assert.Throws<InvalidOperationException>(() => default(JSHandleId).Set(new JSId(IntPtr.Zero)));
        }

        [Fact]
        public void StringMarshalersRoundTrip()
        {
            foreach (var marshaler in new[] { UTF8StringMarshaler.GetInstance(null), AnsiStringMarshaler.GetInstance(null) })
            {
                // Both marshalers must round-trip a non-ASCII character, turn null into a zero
                // pointer and back, and reject a non-string argument.
                var native = marshaler.MarshalManagedToNative("h\u00e9llo");
                Assert.Equal("h\u00e9llo", marshaler.MarshalNativeToManaged(native));
                marshaler.CleanUpNativeData(native);
                Assert.Equal(IntPtr.Zero, marshaler.MarshalManagedToNative(null));
                Assert.Null(marshaler.MarshalNativeToManaged(IntPtr.Zero));
                Assert.Throws<MarshalDirectiveException>(() => marshaler.MarshalManagedToNative(42));
            }
            var utf8 = UTF8StringMarshaler.GetInstance(null).MarshalManagedToNative("\u00e9");
            // In UTF-8, é takes two bytes with 0xC3 first, so the terminating zero sits at offset
            // 2.
            Assert.Equal(0xC3, Marshal.ReadByte(utf8));
            Assert.Equal(0, Marshal.ReadByte(utf8, 2));
            Marshal.FreeHGlobal(utf8);

            // The cookie is matched case-sensitively: "const" marks a const string marshaler,
            // "Const" does not.
            Assert.True(((StringMarshalerBase)UTF8StringMarshaler.GetInstance("const")).IsConstStringMarshaler);
            Assert.False(((StringMarshalerBase)AnsiStringMarshaler.GetInstance("Const")).IsConstStringMarshaler);
        }

        [Fact]
        public void ArrayMarshalerCopiesStructsIntoOneBlock()
        {
            var marshaler = ArrayMarshaler.GetInstance(null);
            var native = marshaler.MarshalManagedToNative(new[] { JSVal.FromRaw(1), JSVal.FromRaw(2), JSVal.FromRaw(3) });
            // Each JSVal takes eight bytes, so the third element starts at offset 16 and holds raw
            // 3.
            Assert.Equal(3L, Marshal.ReadInt64(native, 16));
            marshaler.CleanUpNativeData(native);
            Assert.Throws<NotSupportedException>(() => marshaler.MarshalNativeToManaged(IntPtr.Zero));
        }

        [Fact]
        public void DllMapAppliesOnlyToItsOsAndWordSize()
        {
            string dll = "mozjs";
            // A "!windows" filter applies on any other OS, so the name is remapped; this assumes a
            // non-Windows host.
            new DllMapItem("mozjs", "libmozjs.so", "!windows", null).GetEntryPoint("JS_GC", ref dll);
            Assert.Equal("libmozjs.so", dll);

            dll = "mozjs";
            // A list of OSes applies only on one of them; neither matches here, so dll is left
            // unchanged.
            new DllMapItem("mozjs", "mozjs.dll", "windows,osx", null).GetEntryPoint("JS_GC", ref dll);
            Assert.Equal("mozjs", dll);

            dll = "mozjs";
            // The word-size filter is set to the opposite of the running process's, so the map
            // does not apply.
            new DllMapItem("mozjs", "libmozjs.so", null, IntPtr.Size == 8 ? "32" : "64").GetEntryPoint("JS_GC", ref dll);
            Assert.Equal("mozjs", dll);

            var map = new DllMapItem("mozjs", "libmozjs.so", null, null);
            // Entries are picked per function: JS_GC moves to another library and name on Linux,
            // and JS_MaybeGC keeps its name and the map's library. The Windows-only JS_Init entry
            // is skipped in favour of the map's target.
            map.AddEntry("libother.so", "JS_GC", "Other_GC", "linux", null);
            map.AddEntry(null, "JS_MaybeGC", null, null, null);
            map.AddEntry("libnever.so", "JS_Init", null, "windows", null);
            dll = "mozjs";
            Assert.Equal("Other_GC", map.GetEntryPoint("JS_GC", ref dll));
            Assert.Equal("libother.so", dll);
            // dll is overwritten on every call, so the library chosen for JS_GC does not carry
            // over.
            Assert.Equal("JS_MaybeGC", map.GetEntryPoint("JS_MaybeGC", ref dll));
            Assert.Equal("libmozjs.so", dll);
            dll = "mozjs";
            Assert.Equal("JS_Init", map.GetEntryPoint("JS_Init", ref dll));
            Assert.Equal("libmozjs.so", dll);
        }

        [Fact]
        public void JSValEncodesEachPrimitiveKind()
        {
            Assert.Null(JSVal.Create(null, null).ToObject(null));
            Assert.True(JSVal.Create(null, null).IsNull);
            Assert.True(JSVal.Undefined.IsUndefined);
            Assert.Null(JSVal.Undefined.ToObject(null));
            Assert.Equal(true, JSVal.Create(true, null).ToObject(null));
            Assert.Equal(false, JSVal.Create(false, null).ToObject(null));
            Assert.Equal(-5, JSVal.Create(-5, null).ToObject(null));
            Assert.Equal(200, JSVal.Create((byte)200, null).ToObject(null));
            Assert.Equal(1.5, JSVal.Create(1.5f, null).ToObject(null));
            Assert.Equal(-0.25, JSVal.Create(-0.25, null).ToObject(null));
            Assert.Equal(4294967296.0, JSVal.Create(4294967296L, null).ToObject(null));
            Assert.Equal(double.NaN, JSVal.Create(double.NaN, null).ToObject(null));
            Assert.True(JSVal.Create(1, null).IsPrimitive);
            Assert.Throws<ArgumentOutOfRangeException>(() => JSVal.Create(new object(), null));

            // Worked encodings: 7 is tag 0x1FFF1 shifted by 47 with payload 7, 1.5 is its plain
            // IEEE bits, and NaN is the one canonical pattern.
            Assert.Equal(0x1FFF1UL << 47 | 7, JSVal.Create(7, null).RawValue);
            Assert.Equal(0x3FF8000000000000UL, JSVal.Create(1.5, null).RawValue);
            Assert.Equal(0x7FF8000000000000UL, JSVal.Create(double.NaN, null).RawValue);
            var value = JSVal.FromRaw(0x1FFF3UL << 47 | 1);
            Assert.Equal(value.RawValue, JSVal.FromRaw(value.Raw).RawValue);
            Assert.Equal(true, JSVal.FromRaw(value.Raw).ToObject(null));

            var obj = JSVal.Create(new IntPtr(0x4000));
            Assert.False(obj.IsPrimitive);
            Assert.Equal(new IntPtr(0x4000), obj.ToJSObject(null).NativeHandle);
            Assert.Null(JSVal.Create(1, null).ToJSObject(null));
        }
    }
}
