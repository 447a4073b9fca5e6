/*
 * Holds one product row: the wrapped InstallProduct, a check flag that starts true, category and
 * version strings, and the version list. text reads through to product, giving an empty string
 * while product is null.
 */
using System.Collections.Generic;
using System.Windows;

namespace InsMan.InsPage
{
    public class ProductData
    {
        public string text
        {
            get
            {
                if (product == null)
                {
                    return string.Empty;
                }
                return product.text;
            }
        }

        public InstallProduct product { get; set; } = null;

        public bool isCheck { get; set; } = true;

        public string bunrui { get; set; } = string.Empty;

        public string ver { get; set; } = string.Empty;

        public List<string> verList { get; set; } = new List<string>();
    }
}
