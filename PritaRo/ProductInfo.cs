/*
 * Holds product id/name pairs and the display rows for knowledge-base issues, with every issue
 * field kept as a string.
 */
namespace PritaRo
{
    public class ProductInfo
    {
        public string id { get; set; }
        public string name { get; set; }
    }

    public class ForKnowledgeBaseListView
    {
        public int notFirst { get; set; }
        public int notLast { get; set; }
        public string Description { get; set; }
        public string IssueId { get; set; }
        public string Workaround { get; set; }
        public string Fixed { get; set; }
        public string FixedInWhichReleaseName { get; set; }
        public string FoundInWhichReleaseName { get; set; }
        public string ProductNames { get; set; }

        /// <summary>
        /// Both counters start at 1 instead of the int default of 0.
        /// </summary>
        public ForKnowledgeBaseListView()
        {
            this.notFirst = 1;
            this.notLast = 1;
        }
    }
}
