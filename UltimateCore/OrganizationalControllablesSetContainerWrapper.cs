/*
 * Exposes OrganizationalControllablesSetContainer under UltimateCore in the component menu.
 */
using UnityEngine;

namespace UltimateCore
{
    [AddComponentMenu("UltimateCore/Organizational Controllables Set Container")]
    public class OrganizationalControllablesSetContainerWrapper : OrganizationalControllablesSetContainer
    {
    }
}
