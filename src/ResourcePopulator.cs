/* ResourcePopulator */
using UnityEngine;
using System.Collections.Generic;

public class ResourcePopulator : AreaBlockPopulator {

    public List<ResourceType> resourceTypes;

    /// <summary>
    /// Populates only when the current area's resource is listed. Outside play mode the type is
    /// Undefined, so Undefined must be listed for blocks to appear in the editor.
    /// </summary>
    protected override void PopulateBlocks() {
        if(resourceTypes.Contains(GetCurrentResourceType()))
            base.PopulateBlocks();
    }

    private ResourceType GetCurrentResourceType() {
        if(!Application.isPlaying)
            return ResourceType.Undefined;
        var session = PlaySession.current;
        return session.GetCurrentAreaResource();
    }
}
