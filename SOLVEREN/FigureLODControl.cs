/*
 * Switches a figure between levels of detail, each made of skinned mesh renderers and mesh shells.
 * Setting lod, whether by hand, by camera distance in autoMode, or by cycling in testMode, runs
 * LODChanged. LODChanged fully enables the chosen level's renderers and shells and cuts every
 * other listed renderer down to the work its master flags ask for. Awake picks the point whose
 * distance is measured, and OnEnable reapplies the stored _lod so the serialized level takes
 * effect after loading and in the editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UltimateSkin;
using UltimatePhysicsRig;
using UltimateCore;
using UnityEngine.Rendering;

namespace SOLVEREN {
	[ExecuteInEditMode] 
	public class FigureLODControl : MonoBehaviour {
		/// <summary>
		/// Per-renderer flags that decide how much work a renderer still does while its level is
		/// not the active one.
		/// </summary>
		[System.Serializable]
		public class UltimateSkinnedMeshRendererConfiguration {
			public UltimateSkinnedMeshRenderer ultimateSkinnedMeshRenderer;
			public bool isBlendShapesMaster;
			public bool isBoundsMaster;
			public bool isPhysicsMaster;
		}

		[System.Serializable]
		public class FigureLODConfiguration {
			public UltimateSkinnedMeshRendererConfiguration[] ultimateSkinnedMeshRendererConfigurations;
			public UltimateMeshShell[] ultimateMeshShells;
			/// <summary>
			/// Camera distance below which auto mode may choose this level; it is read for every
			/// index except 0.
			/// </summary>
			public float distanceFactor;
		}

		public FigureLODConfiguration[] lodConfigurations;

		/// <summary>
		/// The current level's renderers and shells are gathered first. A renderer that also
		/// appears in another level is then skipped by the second pass, so it stays fully on
		/// instead of being turned off.
		/// </summary>
		protected void LODChanged() {
			if(lodConfigurations == null || lodConfigurations.Length == 0) {
				return;
			}
			// An out-of-range level is clamped to the last one and written back to _lod; with 3
			// levels, a value of 5 becomes 2.
			if(lodConfigurations.Length <= _lod) {
				_lod = lodConfigurations.Length - 1;
			}
			var lc = lodConfigurations[_lod];
			if(lc != null) {
				var masterRenderers = new HashSet<UltimateSkinnedMeshRenderer>();
				var masterMeshShells = new HashSet<UltimateMeshShell>();
				if(lc.ultimateSkinnedMeshRendererConfigurations != null) {
					foreach (var usmrc in lc.ultimateSkinnedMeshRendererConfigurations) {
						var usmr = usmrc.ultimateSkinnedMeshRenderer;
						if (usmr != null) {
							usmr.DoBlendShapes = true;
							usmr.DoBoneChanges = true;
							usmr.DoSkin = true;
							usmr.DoMeshUpdate = true;
							usmr.DoDraw = true;
							masterRenderers.Add(usmr);
						}
					}
				}
				if(lc.ultimateMeshShells != null) {
					foreach(var ums in lc.ultimateMeshShells) {
						if(ums != null) {
							ums.DoUpdate = true;
							masterMeshShells.Add(ums);
						}
					}
				}

				// This pass visits every level, the active one included; objects collected above
				// are left untouched.
				foreach(var lc2 in lodConfigurations) {
					if (lc2.ultimateSkinnedMeshRendererConfigurations != null) {
						foreach (var usmrc in lc2.ultimateSkinnedMeshRendererConfigurations) {
							var usmr = usmrc.ultimateSkinnedMeshRenderer;
							if (usmr != null) {
								if (!masterRenderers.Contains(usmr)) {
									usmr.DoBlendShapes = usmrc.isBlendShapesMaster;
									// A renderer outside the active level stops drawing and
									// updating its mesh. It keeps blend shapes if it is the
									// blend-shape master, and keeps bones and skinning if it is
									// the physics or bounds master.
									usmr.DoBoneChanges = usmrc.isPhysicsMaster || usmrc.isBoundsMaster;
									usmr.DoSkin = usmrc.isPhysicsMaster || usmrc.isBoundsMaster;
									usmr.DoMeshUpdate = false;
									usmr.DoDraw = false;
								}
							}
						}
					}
					if(lc2.ultimateMeshShells != null) {
						foreach(var ums in lc2.ultimateMeshShells) {
							if(ums != null) {
								if(!masterMeshShells.Contains(ums)) {
									ums.DoUpdate = false;
								}
							}
						}
					}
				}
			}
			else {
				// A null entry at the chosen index raises an exception rather than being skipped.
				throw new Exception("LOD configuration for LOD " + _lod + " is null");
			}
		}

		[SerializeField] 
		[HideInInspector] 
		protected int _lod;

		/// <summary>
		/// Assigning the current value does nothing; only a real change reruns LODChanged.
		/// </summary>
		public int lod {
			get {
				return _lod;
			}
			set {
				if(_lod != value) {
					_lod = value;
					LODChanged();
				}
			}
		}

		public List<UltimateSkinnedMeshRenderer> GetUltimateSkinnedMeshRenderers() {
			var urs = new List<UltimateSkinnedMeshRenderer>();
            if (lodConfigurations != null) {
                for (int i = 0; i < lodConfigurations.Length; i++) {
                    var lc = lodConfigurations[i];
                    if (lc != null && lc.ultimateSkinnedMeshRendererConfigurations != null) {
                        foreach (var usmrc in lc.ultimateSkinnedMeshRendererConfigurations) {
                            if (usmrc != null) {
                                if (usmrc.ultimateSkinnedMeshRenderer != null) {
                                    urs.Add(usmrc.ultimateSkinnedMeshRenderer);
                                }
                            }
                        }
                    }
                }
            }
			return urs;
		}

		protected Transform primaryFocusPoint;

		/// <summary>
		/// The highest level auto mode may choose. Update clamps it to the last configured level.
		/// </summary>
		public int maxAutoLOD = 2;
		public bool autoMode;
		public bool testMode;
		public float testModeChangeRate = 2f;

		protected float _testModeTime;

		/// <summary>
		/// Distance is measured from the figure's primary focus point if it has one, otherwise from
		/// the object connected to the first physics rig node, otherwise from this transform.
		/// </summary>
		protected void Awake() {
			var figure = GetComponent<Figure>();
			if(figure != null && figure.primaryFocusPoint != null) {
				primaryFocusPoint = figure.primaryFocusPoint.transform;
			}
			else {
				var pr = GetComponent<PhysicsRig>();
				if(pr != null && pr.nodes != null && pr.nodes.First != null && pr.nodes.First.Value != null && pr.nodes.First.Value.ConnectedGameObject != null) {
					primaryFocusPoint = pr.nodes.First.Value.ConnectedGameObject.transform;
				}
				else {
					primaryFocusPoint = transform;
				}
			}
		}

		/// <summary>
		/// Reapplies the stored level on every enable, including in edit mode, because the class
		/// runs in edit mode.
		/// </summary>
		protected void OnEnable() {
			LODChanged();
		}

		protected void OnDisable() {
		}

		protected void Update() {
			if(autoMode) {
				if(lodConfigurations != null && lodConfigurations.Length > 0) {
					if(Application.isPlaying && Camera.main != null) {
						float d = Vector3.Distance(primaryFocusPoint.position, Camera.main.transform.position);
						int newLOD = 0;
						int maxLOD = maxAutoLOD;
						if(maxLOD >= lodConfigurations.Length) {
							maxLOD = lodConfigurations.Length - 1;
						}
						// Searches from the highest allowed level down to 1 and takes the first
						// level whose distanceFactor is greater than the camera distance; level 0
						// is the fallback. With factors {x, 5, 10} and maxAutoLOD 2, a distance of
						// 3 or 7 picks 2, and a distance of 12 picks 0.
						for(int i = maxLOD; i > 0; i--) {
							if(d < lodConfigurations[i].distanceFactor) {
								newLOD = i;
								break;
							}
						}
						lod = newLOD;
					}
				}
			}
			if (Application.isPlaying) {
				if (testMode) {
					// Test mode runs whether or not autoMode is on. Each time testModeChangeRate
					// seconds pass it moves up one level, wrapping from the last level back to 0.
					_testModeTime += Time.deltaTime;
					if (_testModeTime > testModeChangeRate) {
						_testModeTime = 0f;
						lod = (_lod + 1) % lodConfigurations.Length;
					}
				}
			}
		}
	}
}
