/*
 * Asset holding a list of blend shape data plus creator and interactable settings, with a string
 * key-value store for extra metadata.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Unity.Collections;
using Unity.Jobs;
using Unity.Burst;
using UnityEngine.Animations;
using Unity.Mathematics;
using UnityEngine.Video;

namespace UltimateSkin
{
    public class UltimateBlendShapeDataBank : ScriptableObject
    {
        public List<UltimateBlendShapeData> blendShapesData;
        public bool interactable = true;
        public string creator = "";

        /// <summary>
        /// Unity does not serialize Dictionary fields, so metadata lives only in memory;
        /// RegisterMetaData overwrites an existing key and GetMetaData returns null for a missing
        /// one.
        /// </summary>
        protected Dictionary<string, string> _additionalMetaData = new Dictionary<string, string>();

        public void RegisterMetaData(string key, string value)
        {
            if (_additionalMetaData.ContainsKey(key))
            {
                _additionalMetaData[key] = value;
            }
            else
            {
                _additionalMetaData.Add(key, value);
            }
        }
        public string GetMetaData(string key)
        {
            if (_additionalMetaData.ContainsKey(key))
            {
                return _additionalMetaData[key];
            }
            else
            {
                return null;
            }
        }
    }
}
