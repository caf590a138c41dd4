using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>An ISV's certification of an update for some of its products.</summary>
    [DataContract]
    public class ISVCertification
    {
        public ISVCertification(string name, List<ISVProduct> products)
        {
            Name = name;
            Products = products;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public List<ISVProduct> Products { get; set; }
    }

    [DataContract]
    public class ISVProduct
    {
        public ISVProduct(uint productId, string name, bool allVersions, string version)
        {
            ProductId = productId;
            Name = name;
            AllVersions = allVersions;
            Version = version;
        }

        [DataMember]
        public uint ProductId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public bool AllVersions { get; set; }

        [DataMember]
        public string Version { get; set; }
    }
}
