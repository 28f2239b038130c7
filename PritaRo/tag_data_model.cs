using System;

namespace PritaRo
{
    /// <summary>
    /// Class tag_item represents Multiview Tag object.
    /// </summary>
    public class tag_item
    {
        #region properties
        public Guid id { get; set; }
        public string selfLink { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Marks whether the user may pick this tag, separate from where it sits in the hierarchy.
        /// </summary>
        public bool selectable { get; set; }

        /// <summary>
        /// Each tag holds its parent tag object, so a hierarchy is built by following parent links
        /// upward.
        /// </summary>
        public tag_item parent { set; get; }
        public Guid[] apps { set; get; }
        #endregion
    }

    /// <summary>
    /// Class tag_list represents Multiview Tag list object.
    /// </summary>
    public class tag_list
    {
        #region properties
        public string selfLink { get; set; }

        public tag_item[] items { get; set; }
        #endregion
    }
}
