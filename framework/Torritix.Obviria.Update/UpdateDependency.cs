using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>The components an update depends on and that depend on it.</summary>
    [DataContract]
    public class UpdateDependency
    {
        public UpdateDependency(List<Guid> childComponents, List<Guid> parentComponents, List<Guid> rootComponents)
        {
            ChildComponents = childComponents;
            ParentComponents = parentComponents;
            RootComponents = rootComponents;
        }

        [DataMember]
        public List<Guid> ChildComponents { get; set; }

        [DataMember]
        public List<Guid> ParentComponents { get; set; }

        [DataMember]
        public List<Guid> RootComponents { get; set; }
    }
}
