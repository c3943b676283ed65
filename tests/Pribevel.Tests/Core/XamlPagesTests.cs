using System;
using System.Collections.Generic;
using System.Linq;
using Pribevel.Mobile.Core.Views;
using Xamarin.Forms;
using Pribevel.Tests.App;
using Xunit;

namespace Pribevel.Tests.Core
{
    [Collection(AppCollection.Name)]
    public class XamlPagesTests
    {
        public XamlPagesTests(AppDriver fixture)
        {
        }

        public static IEnumerable<object[]> Pages() => typeof(Pribevel.Mobile.Core.App).Assembly.GetTypes()
            .Where(t => t.Namespace == typeof(LoginPage).Namespace && typeof(Page).IsAssignableFrom(t) && !t.IsAbstract)
            .Select(t => new object[] { t.Name });

        /// <summary>
        /// Each page builds its view from XAML (or code), finding every static resource it names
        /// in the page or in App.xaml.
        /// </summary>
        [Theory]
        [MemberData(nameof(Pages))]
        public void Page_LoadsAgainstTheAppResources(string pageName)
        {
            var pageType = typeof(Pribevel.Mobile.Core.App).Assembly.GetType(typeof(LoginPage).Namespace + "." + pageName);

            var page = (Page)Activator.CreateInstance(pageType);

            Assert.NotNull(page is ContentPage content ? content.Content : page);
        }
    }
}
