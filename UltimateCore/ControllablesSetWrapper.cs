/*
 * Concrete ControllablesSet component listed under the UltimateCore add-component menu; it adds no
 * members.
 */
using UnityEngine;


namespace UltimateCore
{
	[AddComponentMenu("UltimateCore/Controllables Set")]
	public class ControllablesSetWrapper : ControllablesSet
	{

	}
}
