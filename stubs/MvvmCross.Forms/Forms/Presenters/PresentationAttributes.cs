// Stand-in for MvvmCross.Forms' presentation attributes: how the presenter shows a page.
using System;

namespace MvvmCross.Forms.Presenters.Attributes
{
    public enum MasterDetailPosition
    {
        Root,
        Master,
        Detail
    }

    /// <summary>
    /// Pushed on the current navigation page; NoHistory (or no navigation page) makes it the
    /// application's main page, in a new navigation page. Title, when given, becomes the page title.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class MvxContentPagePresentationAttribute : Attribute
    {
        public string Title { get; set; }

        public bool NoHistory { get; set; }
    }

    /// <summary>
    /// Root: the application's main page. Master: the master of the current master-detail page.
    /// Detail: pushed on the detail's navigation page, or with NoHistory (or no navigation page)
    /// the new detail. WrapInNavigationPage defaults to true except for Master.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class MvxMasterDetailPagePresentationAttribute : Attribute
    {
        public MvxMasterDetailPagePresentationAttribute(MasterDetailPosition position = MasterDetailPosition.Detail)
        {
            Position = position;
            WrapInNavigationPage = position != MasterDetailPosition.Master;
        }

        public MasterDetailPosition Position { get; }

        public bool NoHistory { get; set; }

        public bool WrapInNavigationPage { get; set; }
    }
}
