/*
 * Local install state: the product shape, the product tree, version entries of the install CSV
 * files, and the maintenance limit, which stays DateTime.MinValue until set.
 */
using System;
using System.Collections.Generic;

namespace InsMan
{
    /// <summary>
    /// インストール用ローカル情報
    /// </summary>
    public class LocalInstallData
    {
        public ProductShape shape { get; set; }
        public List<InstallProduct> productList { get; set; }
        public List<InstallationConfig> installationList { get; set; } // インストール用CSVのバージョン情報
        public DateTime MaintenanceLimit { get; set; } = DateTime.MinValue; // 保守期限

    }
}
