/*
 * Converts between the installer's model types and JSON text using Json.NET. Request bodies are
 * built either from a list of data IDs or from small string-to-string dictionaries, so the ID
 * values in them are sent as JSON strings. Parse methods deserialize straight into the target
 * type, and the serializers used for stored data produce indented output. Only the two list
 * readers guard against null or empty input; they return null instead of calling the deserializer.
 */
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using Newtonsoft.Json;
using Ionic.Zip;
using System.Windows;

namespace InsMan.Cmn
{
    public static class Json
    {


        /// <summary>
        /// Produces a JSON array of strings. For example, products with dataId 3 and 7 give
        /// ["3","7"], and an empty list gives [].
        /// </summary>
        public static string MakeUpdateConfigPostData(List<InstallProduct> productList)
        {
            var dataIds = new List<string>();
            foreach (var product in productList)
            {
                dataIds.Add(product.dataId.ToString());
            }
            return JsonConvert.SerializeObject(dataIds);
        }

        public static string MakeDownloadConfigPostData(int productId)
        {
            // For productId 5 this yields {"productId":"5"}, with the number quoted as a string.
            var d = new Dictionary<string, string>() { { "productId", productId.ToString() } };
            return JsonConvert.SerializeObject(d);
        }

        public static string MakeOwnUpdatePostData(int installerId)
        {
            var d = new Dictionary<string, string>() { { "installerId", installerId.ToString() } };
            return JsonConvert.SerializeObject(d);
        }

        public static string MakeInstallationPostData(int productId, string ver)
        {
            var d = new Dictionary<string, string>() { { "productId", productId.ToString() }, { "ver", ver } };
            return JsonConvert.SerializeObject(d);
        }


        public static EmbeddedData ToEmbedded(string json)
        {
            return JsonConvert.DeserializeObject<EmbeddedData>(json);
        }

        public static string EmbeddedToString(EmbeddedData embedded)
        {
            // Indented text that ToEmbedded can read back into an EmbeddedData.
            return JsonConvert.SerializeObject(embedded, Formatting.Indented);
        }


        public static InstallProduct ToInstallProduct(string json)
        {
            return JsonConvert.DeserializeObject<InstallProduct>(json);
        }




        public static UpdateInfo ToUpdateInfo(string json)
        {
            return JsonConvert.DeserializeObject<UpdateInfo>(json);
        }

        public static string UpdateInfoToString(UpdateInfo info)
        {
            return JsonConvert.SerializeObject(info, Formatting.Indented);
        }


        public static string InstallProductListToStirng(List<InstallProduct> list)
        {
            return JsonConvert.SerializeObject(list, Formatting.Indented);
        }


        /// <summary>
        /// Null or empty text returns null, while "[]" returns an empty list, so callers must
        /// handle both outcomes.
        /// </summary>
        public static List<InstallProduct> ToInstallProductList(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<List<InstallProduct>>(json);
        }

        public static string LocalInstallDataToString(List<LocalInstallData> data)
        {
            return JsonConvert.SerializeObject(data, Formatting.Indented);
        }

        /// <summary>
        /// Follows the same null-on-empty rule as ToInstallProductList.
        /// </summary>
        public static List<LocalInstallData> ToLocalInstallData(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<List<LocalInstallData>>(json);
        }



        public static InstallerUpdate ToInstallerUpdate(string json)
        {
            return JsonConvert.DeserializeObject<InstallerUpdate>(json);
        }


        public static InstallationConfig ToInstallationConfig(string json)
        {
            return JsonConvert.DeserializeObject<InstallationConfig>(json);
        }


        public static MaintenanceInfo ToMaintenanceInfo(string json)
        {
            return JsonConvert.DeserializeObject<MaintenanceInfo>(json);
        }


        /// <summary>
        /// The JsonConverter attributes on LogData apply here, so Type and Event appear as enum
        /// names rather than numbers.
        /// </summary>
        public static string MakeLogPostData(LogData data)
        {
            var settings = new JsonSerializerSettings();
            settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            settings.Formatting = Formatting.Indented;
            return JsonConvert.SerializeObject(data, Formatting.Indented);
        }

        /// <summary>
        /// Produces the same body shape as MakeDownloadConfigPostData.
        /// </summary>
        public static string MakeUpdateModulePostData(int productId)
        {
            var d = new Dictionary<string, string>() { { "productId", productId.ToString() } };
            return JsonConvert.SerializeObject(d);
        }

        public static UpdateModuleInfo ToUpdateModuleInfo(string json)
        {
            return JsonConvert.DeserializeObject<UpdateModuleInfo>(json);
        }

        public static LocalPaths ToLocalPaths(string json)
        {
            return JsonConvert.DeserializeObject<LocalPaths>(json);
        }

        public static string LocalPathsToString(LocalPaths paths)
        {
            return JsonConvert.SerializeObject(paths, Formatting.Indented);
        }

    }
}
