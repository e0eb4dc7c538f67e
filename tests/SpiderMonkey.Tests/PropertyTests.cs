/*
 * Tests the bindings for property ids: how own property ids are enumerated and how they convert,
 * and how a property with native getter and setter callbacks is defined and used. Each id list
 * comes from the raw enumeration call wrapped in a JSIdArray bound to the shared Context. The
 * tests dispose each list once they are done with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace SpiderMonkey.Tests
{
    public class PropertyTests : EngineTest
    {
        /// <summary>
        /// Wraps the raw id array together with Context, so that string conversions on its ids can
        /// resolve names; callers must dispose the result.
        /// </summary>
        private JSIdArray Enumerate(JSObject obj)
        {
            return new JSIdArray(JSApi.Instance.JS_Enumerate(Context.Handle, obj.Handle), Context);
        }

        [Fact]
        public void EnumeratesAnObjectsPropertyIds()
        {
            var obj = (JSObject)Context.EvaluateScript("({alpha: 1, beta: 'b', 'gamma delta': null})");
            using (var ids = Enumerate(obj))
            {
                Assert.Equal(3, ids.Length);
                // Named keys come back as string ids only, never as int32 ids.
                Assert.True(ids.All(id => id.IsString && !id.IsInt32));
                Assert.Equal(new[] { "alpha", "beta", "gamma delta" }, ids.Select(id => id.ToString(Context)).ToArray());
                Assert.Equal("beta", ids[1].ToString(Context));
                // Valid indices run from 0 to Length - 1, so both one past the end and -1 throw.
                Assert.Throws<IndexOutOfRangeException>(() => ids[3]);
                Assert.Throws<IndexOutOfRangeException>(() => ids[-1]);
                // A string id is not coerced to a number: asking for its int32 form throws.
                Assert.Throws<InvalidCastException>(() => ids[0].ToInt32());
                JSVal name;
                Assert.Equal(JSBool.JS_TRUE, JSApi.Instance.JS_IdToValue(Context.Handle, ids[2], out name));
                Assert.Equal("gamma delta", name.ToObject(Context));
                // Disposing inside the using block means the block's own Dispose runs a second
                // time, so a repeated Dispose must not throw.
                ids.Dispose();
                Assert.True(ids.IsDisposed);
            }

            var array = (JSObject)Context.EvaluateScript("['a', 'b', 'c']");
            using (var ids = Enumerate(array))
            {
                // Array elements enumerate as int32 index ids, not strings, which is the reverse
                // of the named-key case above.
                Assert.True(ids.All(id => id.IsInt32 && !id.IsString));
                Assert.Equal(new[] { 0, 1, 2 }, ids.Select(id => id.ToInt32()).ToArray());
                Assert.Throws<InvalidCastException>(() => ids[0].ToString(Context));
                JSVal index;
                JSApi.Instance.JS_IdToValue(Context.Handle, ids[2], out index);
                Assert.Equal(2, index.ToObject(Context));
            }
            // An object with no properties yields an empty list rather than null.
            using (var ids = Enumerate((JSObject)Context.EvaluateScript("({})")))
                Assert.Empty(ids);
        }

        [Fact]
        public void PropertyHooksSeeTheirHandles()
        {
            var obj = (JSObject)Context.EvaluateScript("var target = {}; target");
            var stored = new List<object>();
            // The reply embeds the setter's entry count: before any assignment stored is empty,
            // giving "hooked read 0"; one assignment adds three entries, giving "hooked read 3".
            JSPropertyOp getter = (IntPtr cx, JSHandleObject self, JSHandleId id, JSMutableHandleValue vp) =>
            {
                var context = JSContextBase.Get(cx);
                vp.Set(JSVal.Create(id.Get(context).ToString(context) + " read " + stored.Count, context));
                return JSBool.JS_TRUE;
            };
            JSStrictPropertyOp setter = (IntPtr cx, JSHandleObject self, JSHandleId id, JSBool strict, JSMutableHandleValue vp) =>
            {
                var context = JSContextBase.Get(cx);
                var owner = self.Get(context);
                // Records whether the self handle resolves to the same native object as target and
                // carries a non-empty JS handle.
                stored.Add(owner.NativeHandle == obj.NativeHandle && !owner.JSHandle.IsEmpty);
                stored.Add(id.Get(context).ToString(context));
                stored.Add(vp.Get(context).ToObject(context));
                return JSBool.JS_TRUE;
            };
            Assert.Equal(JSBool.JS_TRUE, JSApi.Instance.JS_DefineProperty(Context.Handle, obj.Handle, "hooked", JSVal.Undefined,
                getter, setter, JSPropertyAttributes.JSPROP_ENUMERATE));

            Assert.Equal("hooked read 0", Context.EvaluateScript("target.hooked"));
            Assert.Equal("hooked read 3", Context.EvaluateScript("target.hooked = 42; target.hooked"));
            Assert.Equal(new object[] { true, "hooked", 42 }, stored);
            using (var ids = Enumerate(obj))
                Assert.Equal("hooked", ids.Single().ToString(Context));
            // Native code holds pointers to these delegates, so they are kept alive until every
            // script call that may invoke them has run.
            GC.KeepAlive(getter);
            GC.KeepAlive(setter);
        }
    }
}
