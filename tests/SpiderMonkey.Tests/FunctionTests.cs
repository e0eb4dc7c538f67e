/*
 * Checks calls in both directions between script and .NET. Native functions are defined from
 * NativeFunction callbacks or from plain delegates, whose parameters drive argument conversion.
 * .NET exceptions thrown inside them become script exceptions. Script functions are called back
 * through CallFunction, JSFunction.Invoke and JSFunction.Create.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace SpiderMonkey.Tests
{
    public class FunctionTests : EngineTest
    {
        /// <summary>
        /// Helpers with a default value, a params array, a throwing body and a message holding
        /// format characters, giving each conversion rule a target.
        /// </summary>
        static string Greet(string name, string greeting = "hello") { return greeting + " " + name; }
        static string Pair(double x, int y) { return x + "/" + y; }
        static string Count(string prefix, params int[] values) { return prefix + values.Length + ":" + values.Sum(); }
        static string Kinds(params object[] values) { return string.Join(",", values.Select(v => v == null ? "null" : v.GetType().Name)); }
        static int Fail(int code) { throw new InvalidOperationException("failed with " + code); }
        static void FailWith(string message) { throw new InvalidOperationException(message); }

        [Fact]
        public void NativeFunctionIsCalledFromScript()
        {
            var seen = new List<string>();
            NativeFunction describe = (JSContextBase context, JSObject self, JSVal[] arguments, out JSVal ret) =>
            {
                // Records whether the context is busy during the call, whether this is the global,
                // and each argument as script would stringify it.
                seen.Add(string.Format("{0} {1} {2}", context.IsBusy, self.NativeHandle == Context.GlobalObject.NativeHandle,
                    string.Join(",", arguments.Select(a => a.ToString(context)))));
                ret = JSVal.Create(arguments.Length, context);
                return true;
            };
            Keep(Context.DefineFunction(Context.GlobalObject, "describe", describe, 2, JSFunctionFlags.JSFUN_NONE));
            var holder = (JSObject)Context.EvaluateScript("var holder = {}; holder");
            // The property is read-only and permanent, so the later assignment and delete leave
            // the function in place.
            Keep(Context.DefineFunctionAsProperty(holder, "fixed", describe, 0, JSFunctionFlags.JSFUN_NONE,
                JSPropertyAttributes.JSPROP_READONLY | JSPropertyAttributes.JSPROP_PERMANENT));

            Assert.Equal(3, Context.EvaluateScript("describe(1, 'two', true)"));
            Assert.Equal(0, Context.EvaluateScript("holder.fixed()"));
            // A plain call gets the global as this; a method call gets holder, and with no
            // arguments the joined list is empty.
            Assert.Equal(new[] { "True True 1,two,true", "True False " }, seen);
            // IsBusy is back to false once evaluation returns.
            Assert.False(Context.IsBusy);
            Assert.Equal("function", Context.EvaluateScript("holder.fixed = 5; delete holder.fixed; typeof holder.fixed"));
            Assert.Throws<ArgumentNullException>(() => Context.DefineFunction(null, "f", describe, 0, 0));
            // A null target and a negative arity are both rejected.
            Assert.Throws<ArgumentOutOfRangeException>(() => Context.DefineFunction(holder, "f", describe, -1, 0));
        }

        [Fact]
        public void PrimitiveThisIsBoxed()
        {
            JSObject seenThis = null;
            Keep(Context.DefineFunction(Context.GlobalObject, "self", (JSContextBase context, JSObject self, JSVal[] arguments, out JSVal ret) =>
            {
                seenThis = self;
                ret = self.ToValue();
                return true;
            }, 0, 0));
            // A primitive this is boxed: call('text') gives a String object, so typeof is "object"
            // and it prints as text.
            Assert.Equal("object text", Context.EvaluateScript("var boxed = self.call('text'); typeof boxed + ' ' + boxed"));
            Assert.Equal(true, Context.EvaluateScript("var o = {self: self}; o.self() === o"));
            // The last call, made with no receiver, saw the global object as this.
            Assert.Equal(true, Context.EvaluateScript("self() === this"));
            Assert.Equal(Context.GlobalObject.NativeHandle, seenThis.NativeHandle);
        }

        [Fact]
        public void DelegateArgumentsFollowItsParameters()
        {
            Keep(Context.DefineFunction(Context.GlobalObject, "greet", new Func<string, string, string>(Greet), 0));
            Keep(Context.DefineFunctionAsProperty(Context.GlobalObject, "pair", new Func<double, int, string>(Pair), 0, JSPropertyAttributes.JSPROP_ENUMERATE));
            Keep(JSFunction.Declare("count", new Func<string, int[], string>(Count), Context.GlobalObject, Context, 1, 0));
            Keep(Context.DefineFunction(Context.GlobalObject, "kinds", new Func<object[], string>(Kinds), 0));
            var recorded = new List<string>();
            Keep(Context.DefineFunction(Context.GlobalObject, "record", new Action<string>(recorded.Add), 0));

            // A missing argument takes the parameter's C# default, "hello" here.
            Assert.Equal("hello bob", Context.EvaluateScript("greet('bob')"));
            Assert.Equal("hi bob", Context.EvaluateScript("greet('bob', 'hi')"));
            // A missing int becomes 0, and the string '7' converts to 7 for an int parameter.
            Assert.Equal("2.5/0", Context.EvaluateScript("pair(2.5)"));
            Assert.Equal("3/7", Context.EvaluateScript("pair(3, '7')"));
            // Trailing arguments fill the params array: 1, 2, 3 give length 3 and sum 6, and no
            // arguments give an empty array.
            Assert.Equal("n3:6", Context.EvaluateScript("count('n', 1, 2, 3)"));
            Assert.Equal("n0:0", Context.EvaluateScript("count('n')"));
            // object elements receive int, string, a JSObject wrapper and null, as ToObject
            // converts them.
            Assert.Equal("Int32,String,JSObject,null", Context.EvaluateScript("kinds(1, 'a', {}, null)"));
            // A void delegate returns undefined to script.
            Assert.Equal("undefined", Context.EvaluateScript("typeof record('x')"));
            Assert.Equal(new[] { "x" }, recorded);
        }

        [Fact]
        public void DotNetExceptionsBecomeScriptExceptions()
        {
            Keep(Context.DefineFunction(Context.GlobalObject, "fail", new Func<int, int>(Fail), 0));
            Keep(Context.DefineFunction(Context.GlobalObject, "failNative", (JSContextBase context, JSObject self, JSVal[] arguments, out JSVal ret) =>
            {
                throw new ArgumentException("native failed");
            }, 0, 0));
            // A caught .NET exception is an Error whose message is the exception's message.
            Assert.Equal("Error: failed with 3", Context.EvaluateScript("try { fail(3) } catch (e) { String(e) }"));
            Assert.Equal("native failed", Context.EvaluateScript("try { failNative() } catch (e) { e.message }"));
            // A message is text, neither a .NET format nor a printf format.
            Keep(Context.DefineFunction(Context.GlobalObject, "failWith", new Action<string>(FailWith), 0));
            // The braces and the percent sign reach script unchanged.
            Assert.Equal("{0} at 100%d", Context.EvaluateScript("try { failWith('{0} at 100%d') } catch (e) { e.message }"));
            // Exceptions caught in script produce no report.
            Assert.Empty(Errors);

            // Left uncaught, the same exceptions are reported as plain Errors and surface as
            // SpiderMonkeyException.
            Assert.Throws<SpiderMonkeyException>(() => Context.EvaluateScript("fail(4)"));
            Assert.Throws<SpiderMonkeyException>(() => Context.EvaluateScript("failNative()"));
            Assert.Equal(new[] { "x-bogus://SpiderMonkey:1: Error: failed with 4 (JSEXN_ERR)",
                                 "x-bogus://SpiderMonkey:1: Error: native failed (JSEXN_ERR)" }, Errors);
        }

        [Fact]
        public void DeclaredFunctionRunsThroughTheEngine()
        {
            int calls = 0;
            var function = Context.DefineFunction(Context.GlobalObject, "twice", (JSContextBase context, JSObject self, JSVal[] arguments, out JSVal ret) =>
            {
                calls++;
                ret = JSVal.Create((int)arguments[0].ToObject(context) * 2, context);
                return true;
            }, 1, 0);
            Assert.Equal("twice", function.Name);
            Assert.Equal("twice", function.Id);
            Assert.Equal(1, function.Arity);
            // Both Invoke overloads reach the callback, so calls ends at 2; the second passes the
            // global as this.
            Assert.Equal(42, function.Invoke(21));
            Assert.Equal(8, function.Invoke(Context.GlobalObject, 4));
            Assert.Equal(2, calls);

            // Replacing Invoker redirects the script function already defined, and the old
            // callback is no longer called.
            function.Invoker = (JSContextBase context, JSObject self, JSVal[] arguments, out JSVal ret) =>
            {
                ret = JSVal.Create("replaced", context);
                return true;
            };
            Assert.Equal("replaced", Context.EvaluateScript("twice(1)"));
            Assert.Equal(2, calls);

            // A function made in one context cannot be invoked through another.
            using (var other = JSContext.Create(Runtime, JSClass.GlobalClass))
                Assert.Throws<InvalidOperationException>(() => function.Invoke(other, other.GlobalObject, 1));
        }

        [Fact]
        public void SharedFunctionServesEveryDefinition()
        {
            var callers = new List<string>();
            // One callback is shared by every object it is defined on; self is whichever object
            // the call was made on.
            var shared = new SharedJSFunction("who", (JSContextBase context, JSObject self, JSVal[] arguments, out JSVal ret) =>
            {
                callers.Add((string)self.Get("name"));
                ret = JSVal.Create(arguments.Length, context);
                return true;
            }, 0, 0);
            var first = (JSObject)Context.EvaluateScript("var first = {name: 'first'}; first");
            var second = (JSObject)Context.EvaluateScript("var second = {name: 'second'}; second");
            shared.DefineAsProperty(first, JSPropertyAttributes.JSPROP_ENUMERATE);
            shared.DefineAsProperty(second, JSPropertyAttributes.JSPROP_ENUMERATE);
            var unbound = shared.Define(Context.GlobalObject);

            Assert.Equal(2, Context.EvaluateScript("first.who(1, 2)"));
            Assert.Equal(0, Context.EvaluateScript("second.who()"));
            // Invoking the globally defined copy with first as this makes self first and passes
            // one argument.
            Assert.Equal(1, unbound.Invoke(first, "x"));
            Assert.Equal("who", shared.Name);
            Assert.Equal(new[] { "first", "second", "first" }, callers);
            // The constructor itself rejects a negative arity.
            Assert.Throws<ArgumentOutOfRangeException>(() => new SharedJSFunction("bad", (JSContextBase c, JSObject s, JSVal[] a, out JSVal r) =>
            {
                r = JSVal.Undefined;
                return true;
            }, -1, 0));
        }

        [Fact]
        public void ScriptFunctionsAreCalledFromDotNet()
        {
            Context.EvaluateScript("function kinds() { return Array.prototype.map.call(arguments, function (a) { return a === null ? 'null' : typeof a; }).join(); }" +
                                   "var counter = {step: 10, add: function (n) { return this.step + n; }};" +
                                   "function fails() { throw new Error('inside'); }");
            var counter = (JSObject)Context.EvaluateScript("counter");
            // With a null this, the name is looked up on the global; ints and doubles both arrive
            // as number, and a JSVal passes through as its string.
            Assert.Equal("number,number,string,boolean,null,object,string",
                Context.CallFunction("kinds", null, 1, 2.5, "s", true, null, counter, JSVal.Create("v", Context)));
            // Here the name is found on counter, which is also this, so the result is 10 + 5.
            Assert.Equal(15, Context.CallFunction("add", counter, 5));
            var ex = Assert.Throws<SpiderMonkeyException>(() => Context.CallFunction("missing", null));
            // A name that resolves to no function fails with this message.
            Assert.Equal("missing is not a function!", ex.Message);
            Assert.Throws<SpiderMonkeyException>(() => Context.CallFunction("fails", null));
            Assert.Throws<ArgumentNullException>(() => Context.CallFunction((string)null, null));

            // Get returns a JSFunction for a function property, usable with CallFunction or
            // Invoke.
            var add = (JSFunction)counter.Get("add");
            Assert.Equal(17, Context.CallFunction(add, counter, 7));
            var kinds = (JSFunction)Context.GlobalObject.Get("kinds");
            Assert.Equal("number,string", kinds.Invoke(new[] { JSVal.Create(1, Context), JSVal.Create("a", Context) }));
            // The object cast passes one null argument rather than a null params array.
            Assert.Equal("null", kinds.Invoke((object)null));
            Assert.Throws<SpiderMonkeyException>(() => ((JSFunction)Context.GlobalObject.Get("fails")).Invoke());

            var made = (JSObject)Context.EvaluateScript("(function double(n) { return n * 2; })");
            // Create wraps another function object, which keeps its own name; a non-function
            // object is rejected.
            var double_ = add.Create(made);
            Assert.Equal("double", double_.Name);
            Assert.Equal(42, double_.Invoke(21));
            Assert.Throws<ArgumentOutOfRangeException>(() => add.Create(counter));
        }
    }
}
