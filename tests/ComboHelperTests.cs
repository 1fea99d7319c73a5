/*
 * Checks that ComboHelper.GenerateFileName gives the same name for each of 20000 script paths
 * whether called in parallel or one by one.
 */
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace IxdeRex.Tests
{
    public class ComboHelperTests
    {
        [Fact]
        public void FileNamesMadeAtTheSameTimeAreTheSameAsOneByOne()
        {
            string[] queries = Enumerable.Range(0, 20000).Select(i => "/Scripts/" + i + ".js").ToArray();
            string[] expected = queries.Select(ComboHelper.GenerateFileName).ToArray();
            string[] actual = new string[queries.Length];

            // Each index writes only its own slot, so actual keeps query order for the comparison.
            Parallel.For(0, queries.Length, i => actual[i] = ComboHelper.GenerateFileName(queries[i]));

            Assert.Equal(expected, actual);
        }
    }
}
