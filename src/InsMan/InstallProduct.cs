/*
 * Describes one installable item in a product tree: numeric ids that can also be read as enums,
 * string flags turned into bools, child items and data entries.
 */
using System.Collections.Generic;

namespace InsMan
{
    public class InstallProduct
    {
        public int productId { get; set; }

        /// <summary>
        /// These are plain casts in both directions, so any int is accepted, and a value with no
        /// matching ProductShape member is kept as it is.
        /// </summary>
        public ProductShape ProductIdShape
        {
            get
            {
                return (ProductShape)this.productId;
            }
            set
            {
                this.productId = (int)value;
            }
        }

        public int dataId { get; set; }

        public DataShape DataIdShape
        {
            get
            {
                return (DataShape)this.dataId;
            }
            set
            {
                this.dataId = (int)value;
            }
        }

        public int licenseId { get; set; }

        public string text { get; set; } = string.Empty;

        public string installTargetDir { get; set; } = string.Empty;

        public string comment { get; set; } = string.Empty;

        public string expanded { get; set; } = string.Empty;

        public string need { get; set; } = string.Empty;

        public bool defaultChecked { get; set; }

        public List<InstallProduct> children { get; set; }

        public List<Data> dataList { get; set; }

        /// <summary>
        /// Any text except exactly "false", including the empty default, counts as expanded; IsNeed
        /// works the other way and is true only for exactly "true".
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return this.expanded != "false";
            }
        }

        public bool IsNeed
        {
            get
            {
                return this.need == "true";
            }
        }
    }
}
