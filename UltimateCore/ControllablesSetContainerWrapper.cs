/*
 * Concrete ControllablesSetContainer component listed under the UltimateCore add-component menu;
 * it adds no members.
 */
using UnityEngine;


namespace UltimateCore
{
	[AddComponentMenu("UltimateCore/Controllables Set Container")]
	public class ControllablesSetContainerWrapper : ControllablesSetContainer
	{
	}
}
