/*
 * Checks how ComboInvoker reads a combo query. Initialize returns the extension that picks the
 * combo type, Invoke builds a JavaScriptCombo, CssCombo or null, and Log records each path and the
 * content type. Test parallelization is turned off for the whole assembly, so these tests and the
 * site tests run one after another.
 */
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxdeRex.Tests
{
    public class ComboInvokerTests
    {
        [Fact]
        public void JavaScriptItemsGiveAJavaScriptComboThatCountsPathsOutsideScripts()
        {
            ComboInvoker invoker = new ComboInvoker();

            // Items are split on '&'; /secret.js lies outside /Scripts/, so it counts once in
            // UnsafePathCount yet is still logged as path1.
            Assert.Equal(".js", invoker.Initialize("/Scripts/a.js&/secret.js"));
            Combo combo = invoker.Invoke();

            Assert.IsType<JavaScriptCombo>(combo);
            Assert.Equal(1, combo.UnsafePathCount);
            Assert.Contains("path0 = /Scripts/a.js", invoker.Log);
            Assert.Contains("path1 = /secret.js", invoker.Log);
            Assert.Contains("contentType = application/x-javascript", invoker.Log);
        }

        [Fact]
        public void ContentTypeParameterTakesOnlyTheCssItems()
        {
            ComboInvoker invoker = new ComboInvoker();

            // With contentType=text/css only .css items are taken: /a.css lies outside /Styles/
            // and is counted, and the .js item never reaches the log.
            Assert.Equal(".css", invoker.Initialize("/Styles/a.css&/Scripts/a.js&/a.css&contentType=text/css"));
            Combo combo = invoker.Invoke();

            Assert.IsType<CssCombo>(combo);
            Assert.Equal(1, combo.UnsafePathCount);
            Assert.DoesNotContain("/Scripts/a.js", invoker.Log);
            Assert.Contains("contentType = text/css", invoker.Log);
        }

        [Fact]
        public void ExtensionIsTakenAfterTheLastDot()
        {
            ComboInvoker invoker = new ComboInvoker();

            Assert.Equal(".js", invoker.Initialize("/Scripts/jquery.min.js&http://127.0.0.1:8080/Scripts/b.js"));
            Assert.IsType<JavaScriptCombo>(invoker.Invoke());
            Assert.Equal(".css", new ComboInvoker().Initialize("/Styles/site.min.css"));
        }

        [Fact]
        public void QueryWithoutKnownTypeGivesNoCombo()
        {
            // An empty query and a query whose only extension is .txt both give an empty extension
            // and no combo.
            foreach (string query in new[] { "", "/Scripts/a.txt" })
            {
                ComboInvoker invoker = new ComboInvoker();

                Assert.Equal(string.Empty, invoker.Initialize(query));
                Assert.Null(invoker.Invoke());
            }
        }
    }
}
