using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EchoholdFixPlus;

/// <summary>
/// The game's own prefabs serve as templates. They stay loaded outside the running level, so they
/// are not active in the hierarchy; none loaded gives null.
/// </summary>
internal static class VanillaTemplates
{
    internal static ExtractionPoint ExtractionPoint => Prefabs<global::ExtractionPoint>().FirstOrDefault();

    internal static Transform ChargeArea => Prefabs<ChargingStation>()
        .Select(cs => FindChild(cs.transform, "Charge Area"))
        .FirstOrDefault(t => t != null);

    private static IEnumerable<T> Prefabs<T>() where T : Component =>
        Resources.FindObjectsOfTypeAll<T>().Where(c => c != null && !c.gameObject.activeInHierarchy);

    // Searches everything below, inactive children too.
    internal static Transform FindChild(Transform parent, string name) =>
        parent.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t != parent && t.name == name);
}
