/*
 * Runs scripts through the engine and checks three things: how results convert, how evaluating
 * against an object scopes names, and how errors reach the Error event. As the expected strings
 * show, Errors collects each report as "file:line: message (kind)".
 */
using System;
using Xunit;

namespace SpiderMonkey.Tests
{
    public class EvaluateTests : EngineTest
    {
        [Fact]
        public void ResultsConvertToDotNet()
        {
            // An integer result comes back as int, and a fractional one as double.
            Assert.Equal(42, Context.EvaluateScript("40 + 2"));
            Assert.Equal(1.5, Context.EvaluateScript("3 / 2"));
            Assert.Equal(true, Context.EvaluateScript("1 < 2"));
            Assert.Equal("text", Context.EvaluateScript("'te' + 'xt'"));
            // EvaluateScript must accept a non-ASCII character, here one inside a comment.
            Assert.Equal(10, Context.EvaluateScript("/* caf\u00e9 */ 10"));
            Assert.Null(Context.EvaluateScript("null"));
            Assert.Null(Context.EvaluateScript("undefined"));
            Assert.IsType<JSObject>(Context.EvaluateScript("({})"));
            Assert.IsType<JSFunction>(Context.EvaluateScript("(function () {})"));
            // The emoji is a surrogate pair and must round-trip; length counts UTF-16 units, so
            // three é give three.
            Assert.Equal("h\u00e9llo \u4e16\u754c \ud83d\ude00", Context.EvaluateUnicodeScript("'h\u00e9llo \u4e16\u754c' + ' \ud83d\ude00'"));
            Assert.Equal(3, Context.EvaluateUnicodeScript("'\u00e9\u00e9\u00e9'.length"));
        }

        [Fact]
        public void EvaluatesAgainstAnotherObject()
        {
            var obj = (JSObject)Context.EvaluateScript("var x = 'global'; var holder = {x: 'own'}; holder");
            // Names resolve on obj before the global, so x is "own" and this is holder.
            Assert.Equal("own", Context.EvaluateScript(obj, "x"));
            Assert.Equal(true, Context.EvaluateScript(obj, "this === holder"));
            // A var declared against obj lands on holder, not on the global, as typeof y shows.
            Context.EvaluateScript(obj, "var y = x + '!'");
            Assert.Equal("own!", Context.EvaluateScript("holder.y"));
            Assert.Equal("undefined", Context.EvaluateScript("typeof y"));

            JSVal value;
            Assert.True(Context.EvaluateUnicodeScript(obj, "var z = '\u00e9' + x; z", "z.js", 1, out value));
            Assert.Equal("\u00e9own", value.ToObject(Context));
            Assert.Equal("\u00e9own", Context.EvaluateScript("holder.z"));
            // The out overloads return whether evaluation succeeded and leave the result
            // unconverted.
            Assert.True(Context.EvaluateScript(Context.GlobalObject, "x", "x.js", 1, out value));
            Assert.Equal("global", value.ToObject(Context));
        }

        [Fact]
        public void ScriptErrorsRaiseTheErrorEvent()
        {
            object sender = null;
            Context.Error += (s, e) => sender = s;
            JSVal value;
            Assert.Throws<SpiderMonkeyException>(() =>
                Context.EvaluateScript(Context.GlobalObject, "\n\nthrow new RangeError('out of ' + 'range')", "range.js", 10, out value));
            Assert.Same(Context, sender);
            Assert.Throws<SpiderMonkeyException>(() => Context.EvaluateUnicodeScript("var = ;"));
            Assert.Throws<SpiderMonkeyException>(() => Context.EvaluateScript("undefinedName"));
            Assert.Equal(new[] {
                "range.js:12: RangeError: out of range (JSEXN_RANGEERR)",
                "x-bogus://SpiderMonkey:1: SyntaxError: missing variable name (JSEXN_SYNTAXERR)",
                "x-bogus://SpiderMonkey:1: ReferenceError: undefinedName is not defined (JSEXN_REFERENCEERR)"
            }, Errors);
            Assert.Throws<ArgumentNullException>(() => Context.EvaluateScript(null));
        }

        [Fact]
        public void ThrowErrorOutsideScriptReportsAtOnce()
        {
            string unicode = null;
            Context.Error += (s, e) => unicode = e.Report.UnicodeMessage;
            Context.ThrowError("failed at {0}: \u00e9\u4e16", 7);
            Assert.Equal(new[] { ":0: failed at 7: \u00e9\u4e16 (JSEXN_ERR)" }, Errors);
            Assert.Equal("failed at 7: \u00e9\u4e16", unicode);
            // ThrowException reports a .NET exception's message the same way.
            Context.ThrowException(new InvalidOperationException("from .NET"));
            Assert.Equal(":0: from .NET (JSEXN_ERR)", Errors[1]);
        }

        [Fact]
        public void DontReportUncaughtLeavesTheReportToThrowPendingException()
        {
            // With this option, an uncaught exception stays pending instead of being reported.
            Context.Options = JSOptions.JSOPTION_DONT_REPORT_UNCAUGHT;
            JSVal value;
            using (new JSAutoCompartment(Context))
            {
                // 23 is the length of the script text "throw new Error('kept')".
                Assert.Equal(JSBool.JS_FALSE, JSApi.Instance.JS_EvaluateScript(Context.Handle, Context.GlobalObject.Handle,
                    "throw new Error('kept')", 23, "kept.js", 3, out value));
                Assert.Empty(Errors);
                Assert.Equal(JSBool.JS_TRUE, JSApi.Instance.JS_IsExceptionPending(Context.Handle));
                // ThrowPendingException reports the pending exception, throws, and clears it, as
                // the next two assertions show.
                Assert.Throws<SpiderMonkeyException>(() => JSApi.ThrowPendingException(Context));
            }
            Assert.Equal(new[] { "kept.js:3: Error: kept (JSEXN_ERR)" }, Errors);
            Assert.Equal(JSBool.JS_FALSE, JSApi.Instance.JS_IsExceptionPending(Context.Handle));
            // With nothing pending, this call returns without throwing.
            JSApi.ThrowPendingException(Context, true);

            // Through EvaluateScript the error is still reported exactly once, bringing Errors to
            // two.
            Assert.Throws<SpiderMonkeyException>(() => Context.EvaluateScript("throw new TypeError('once')"));
            Assert.Equal("x-bogus://SpiderMonkey:1: TypeError: once (JSEXN_TYPEERR)", Errors[1]);
            Assert.Equal(2, Errors.Count);
        }
    }
}
