/*
 * Switches the culture through CultureResources.ChangeCulture and checks three things:
 * Properties.Resources returns translated text, the CultureResources indexer agrees with it, and
 * bound views get an "Item[]" change notice.
 */
using System.ComponentModel;
using System.Globalization;
using LandeBex.Cultures;
using Xunit;

namespace LandeBex.Tests
{
    /// <summary>
    /// ChangeCulture changes static state that every test reading resources sees, so this
    /// collection runs with parallelization disabled.
    /// </summary>
    [CollectionDefinition("Culture", DisableParallelization = true)]
    public class CultureCollection { }

    [Collection("Culture")]
    public class CultureTests
    {
        [Fact]
        public void ChangeCultureTranslatesTheStringsAndTellsTheBoundViews()
        {
            string changed = null;
            PropertyChangedEventHandler handler = (s, e) => changed = e.PropertyName;
            CultureResources.Instance.PropertyChanged += handler;
            try
            {
                foreach (string name in new[] { "de-DE", "zh-CN", "ko-KR" })
                {
                    changed = null;
                    CultureResources.ChangeCulture(new CultureInfo(name));
                    Assert.NotEqual("Add", Properties.Resources.Add);
                    Assert.Equal(Properties.Resources.Add, CultureResources.Instance["Add"]);
                    // "Item[]" is the property name WPF bindings use for an indexer change, so
                    // this one notice refreshes every binding to an indexed string.
                    Assert.Equal("Item[]", changed);
                }
                CultureResources.ChangeCulture(new CultureInfo("en-US"));
                Assert.Equal("Add", Properties.Resources.Add);
            }
            finally
            {
                CultureResources.Instance.PropertyChanged -= handler;
                CultureResources.ChangeCulture(null);
            }
        }
    }
}
