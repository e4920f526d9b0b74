/*
 * Finds blend shapes by UID, name or ID, reads and writes their values, and drives the per-frame
 * blend shape pipeline of the skinned mesh renderer. Lookups check the runtime dictionaries before
 * the configured ones and build the lookups lazily on first use. CalculateBlendShapes picks one
 * path from the validated process option and the normal and tangent settings. It then runs the
 * shapes in changedBlendShapes through calculate, apply, optional normalize and bone adjustment
 * steps, and calls ResetChangedBlendShapes last. The apply step sets the shared blendShapesChanged
 * flag and per-bone dirty markers that later steps read and clear, so the order matters. InitBones
 * fills the bone component array and, in play mode, the persistent native arrays the job paths
 * use.
 */
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Jobs;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.Profiling;

namespace UltimateSkin
{
    public partial class UltimateSkinnedMeshRenderer : MonoBehaviour
    {
        /// <summary>
        /// Resolves a UID with two dictionary lookups. A runtime entry wins over a configured one
        /// with the same UID, and a runtime entry whose value is null falls through to the
        /// configured dictionary. The result is null when neither dictionary yields a shape, and
        /// the value getters and setters below treat that as a no-op.
        /// </summary>
        public UltimateBlendShape GetBlendShape(string blendShapeUID)
        {
            // Utilized when the Skin needs to access a BlendShape that it's Bones Control
            // this is because Bones don't know about their BlendShapes, only the SkinnedMeshRenderer does. 
            // Why not have the Bones know their BlendShapes? Because BlendShapes are NOT a 1:1 of Bone, a single BlendShape can impact multiple Bones
            if (blendShapeUIDToBlendShape == null)
            {
                // Only the configured UID dictionary being null triggers the build, and the
                // fallback lookup below uses it without a further check, so BuildBlendShapeLookups
                // has to leave it non-null.
                BuildBlendShapeLookups();
            }


            // Shared out target for both lookups; the second TryGetValue overwrites whatever the
            // first left in it.
            UltimateBlendShape r;


            // O(1)
            if (runtimeBlendShapeUIDToBlendShape != null)
            {
                // The runtime dictionary may be null and is then skipped; when present it is
                // consulted first so runtime shapes shadow configured ones.
                runtimeBlendShapeUIDToBlendShape.TryGetValue(blendShapeUID, out r);
                if (r != null)
                {
                    return r;
                }
            }

            // O(1)
            blendShapeUIDToBlendShape.TryGetValue(blendShapeUID, out r);

            // Null when the UID is in neither dictionary.
            return r;
        }

        /// <summary>
        /// Same two-stage lookup as GetBlendShape, keyed by name through the name dictionaries;
        /// names and UIDs are separate keys, so a string that is some shape's UID does not find
        /// that shape here unless it is also its name.
        /// </summary>
        public UltimateBlendShape GetBlendShapeByName(string blendShapeName)
        {
            // Utilized when the Skin needs to access a BlendShape that it's Bones Control
            // this is because Bones don't know about their BlendShapes, only the SkinnedMeshRenderer does. 
            // Why not have the Bones know their BlendShapes? Because BlendShapes are NOT a 1:1 of Bone, a single BlendShape can impact multiple Bones
            if (blendShapeNameToBlendShape == null)
            {
                // The lazy build is triggered by the name dictionary being null, independently of
                // the checks in the UID and ID lookups.
                BuildBlendShapeLookups();
            }


            UltimateBlendShape r;


            // O(1)
            if (runtimeBlendShapeNameToBlendShape != null)
            {
                // A runtime name entry shadows a configured shape with the same name.
                runtimeBlendShapeNameToBlendShape.TryGetValue(blendShapeName, out r);
                if (r != null)
                {
                    return r;
                }
            }

            // O(1)
            blendShapeNameToBlendShape.TryGetValue(blendShapeName, out r);

            return r;
        }

        /// <summary>
        /// Get a BlendShape by its ID (UUID string identifier).
        /// O(1) dictionary lookup.
        /// </summary>
        public UltimateBlendShape GetBlendShapeById(string blendShapeId)
        {
            // Unlike the UID and name lookups, this one rejects null or empty keys before any
            // dictionary is touched, so an empty ID neither builds the lookups nor reaches
            // TryGetValue.
            if (string.IsNullOrEmpty(blendShapeId))
                return null;

            if (blendShapeIdToBlendShape == null)
            {
                BuildBlendShapeLookups();
            }

            UltimateBlendShape r;

            // O(1) - check runtime dictionary first
            if (runtimeBlendShapeIdToBlendShape != null)
            {
                // A runtime ID entry shadows a configured one; a missing or null entry falls
                // through to the configured dictionary.
                runtimeBlendShapeIdToBlendShape.TryGetValue(blendShapeId, out r);
                if (r != null)
                {
                    return r;
                }
            }

            // O(1) - fall back to configured dictionary
            blendShapeIdToBlendShape.TryGetValue(blendShapeId, out r);

            // Null when the ID is found in neither dictionary.
            return r;
        }

        /// <summary>
        /// Writes zero through the SetValue setter rather than a field, so whatever that setter
        /// does runs for each shape. Configured shapes come from the blendShapes list, runtime
        /// shapes from the values of the runtime UID dictionary.
        /// </summary>
        public void ZeroAllBlendShapes()
        {
            foreach (var b in blendShapes)
            {
                b.SetValue = 0;
            }

            // This dictionary may be null, as the lookups above also allow, so it is guarded.
            if (runtimeBlendShapeUIDToBlendShape != null)
            {
                foreach (var b in runtimeBlendShapeUIDToBlendShape.Values)
                {
                    b.SetValue = 0;
                }
            }
        }

        /// <summary>
        /// Returns 0 for an unknown UID, so a missing shape cannot be told apart from one set to 0;
        /// call GetBlendShape when existence matters.
        /// </summary>
        public float GetBlendShapeValue(string blendShapeUID)
        {
            float value = 0.0f;
            var blendShape = GetBlendShape(blendShapeUID);
            if (blendShape != null)
            {
                value = blendShape.SetValue;
            }

            return value;
        }

        public float GetBlendShapeValueByName(string blendShapeName)
        {
            float value = 0.0f;
            // Name-based counterpart of GetBlendShapeValue with the same 0 result for an unknown
            // name.
            var blendShape = GetBlendShapeByName(blendShapeName);
            if (blendShape != null)
            {
                value = blendShape.SetValue;
            }

            return value;
        }

        /// <summary>
        /// An unknown UID is ignored: nothing is created, logged or thrown here.
        /// </summary>
        public void SetBlendShapeValue(string blendShapeUID, float value)
        {
            var blendShape = GetBlendShape(blendShapeUID);
            if (blendShape != null)
            {
                blendShape.SetValue = value;
            }
        }

        /// <summary>
        /// Name-based counterpart of SetBlendShapeValue; an unknown name is ignored.
        /// </summary>
        public void SetBlendShapeValueByName(string blendShapeName, float value)
        {
            var blendShape = GetBlendShapeByName(blendShapeName);
            if (blendShape != null)
            {
                blendShape.SetValue = value;
            }
        }

        /// <summary>
        /// Set a BlendShape value using its long ID, falling back to its ID.
        /// O(1) dictionary lookups.
        /// </summary>
        public void SetBlendShapeValueById(string blendShapeLongId, string blendShapeId, float value)
        {
            // Both keys go through the same ID lookups, the long ID first. Example: a null long ID
            // and an ID that resolves skip the first lookup and set the shape found by the ID; if
            // both keys are empty, nothing is looked up and the value is dropped.
            UltimateBlendShape blendShape = null;
            if (!string.IsNullOrEmpty(blendShapeLongId))
            {
                blendShape = GetBlendShapeById(blendShapeLongId);
            }

            // The plain ID is tried only when the long ID was empty or found nothing.
            if (blendShape == null && !string.IsNullOrEmpty(blendShapeId))
            {
                blendShape = GetBlendShapeById(blendShapeId);
            }

            if (blendShape != null)
            {
                blendShape.SetValue = value;
            }
        }

        /// <summary>
        /// CPU path. These calculate methods hand no output buffers to the shapes, so each shape
        /// keeps what it computes until the matching Apply method passes it the shared arrays. The
        /// two flags tell each shape whether bone and pose-bone movement are part of the work.
        /// </summary>
        protected void CalculateBlendShapeChangesPosition()
        {
            for (int blendShapeIndex = 0; blendShapeIndex < changedBlendShapes.Count; blendShapeIndex++)
            {
                changedBlendShapes[blendShapeIndex].RunIncrementalValuePositionCalculate(
                        _enableBoneBlendShapesBoneMovementBase, _enableBonePoseBlendShapesBoneMovementBase);
            }
        }

        /// <summary>
        /// Adds normals to each shape's work; pair it with ApplyBlendShapesPositionNormal so the
        /// same data set is computed and applied.
        /// </summary>
        protected void CalculateBlendShapeChangesPositionNormal()
        {
            for (int blendShapeIndex = 0; blendShapeIndex < changedBlendShapes.Count; blendShapeIndex++)
            {
                changedBlendShapes[blendShapeIndex].RunIncrementalValuePositionNormalCalculate(
                        _enableBoneBlendShapesBoneMovementBase, _enableBonePoseBlendShapesBoneMovementBase);
            }
        }

        /// <summary>
        /// Adds normals and tangents; pair it with ApplyBlendShapesPositionNormalTangent.
        /// </summary>
        protected void CalculateBlendShapeChangesPositionNormalTangent()
        {
            for (int blendShapeIndex = 0; blendShapeIndex < changedBlendShapes.Count; blendShapeIndex++)
            {
                changedBlendShapes[blendShapeIndex].RunIncrementalValuePositionNormalTangentCalculate(
                        _enableBoneBlendShapesBoneMovementBase, _enableBonePoseBlendShapesBoneMovementBase);
            }
        }

        /// <summary>
        /// Used by the UsingJobs path: each shape's Run variant is invoked and nothing is
        /// scheduled, so no Finish step follows it in CalculateBlendShapes.
        /// </summary>
        protected void RunCalculateBlendShapeChangesPositionJobs()
        {
            for (int blendShapeIndex = 0; blendShapeIndex < changedBlendShapes.Count; blendShapeIndex++)
            {
                changedBlendShapes[blendShapeIndex].RunIncrementalValuePositionCalculateJob(
                        _enableBoneBlendShapesBoneMovementBase, _enableBonePoseBlendShapesBoneMovementBase);
            }
        }

        protected void RunCalculateBlendShapeChangesPositionNormalJobs()
        {
            for (int blendShapeIndex = 0; blendShapeIndex < changedBlendShapes.Count; blendShapeIndex++)
            {
                changedBlendShapes[blendShapeIndex].RunIncrementalValuePositionNormalCalculateJob(
                        _enableBoneBlendShapesBoneMovementBase, _enableBonePoseBlendShapesBoneMovementBase);
            }
        }

        protected void RunCalculateBlendShapeChangesPositionNormalTangentJobs()
        {
            for (int blendShapeIndex = 0; blendShapeIndex < changedBlendShapes.Count; blendShapeIndex++)
            {
                changedBlendShapes[blendShapeIndex].RunIncrementalValuePositionNormalTangentCalculateJob(
                        _enableBoneBlendShapesBoneMovementBase, _enableBonePoseBlendShapesBoneMovementBase);
            }
        }

        /// <summary>
        /// Schedules one job per changed shape and returns without waiting;
        /// FinishCalculateBlendShapeChangeJobs must be called before any Apply step reads the
        /// results, which is the order CalculateBlendShapes uses.
        /// </summary>
        protected void ScheduleCalculateBlendShapeChangesPositionJobs()
        {
            for (int blendShapeIndex = 0; blendShapeIndex < changedBlendShapes.Count; blendShapeIndex++)
            {
                changedBlendShapes[blendShapeIndex].ScheduleIncrementalValuePositionCalculateJob(
                        _enableBoneBlendShapesBoneMovementBase, _enableBonePoseBlendShapesBoneMovementBase);
            }
        }

        /// <summary>
        /// Parallel variant; innerLoopBatchCount is forwarded to each shape, the same value the
        /// parallel normalize jobs below use as their batch size.
        /// </summary>
        protected void ScheduleCalculateBlendShapeChangesPositionParallelJobs()
        {
            for (int blendShapeIndex = 0; blendShapeIndex < changedBlendShapes.Count; blendShapeIndex++)
            {
                changedBlendShapes[blendShapeIndex].ScheduleIncrementalValuePositionCalculateJobs(innerLoopBatchCount,
                        _enableBoneBlendShapesBoneMovementBase, _enableBonePoseBlendShapesBoneMovementBase);
            }
        }

        protected void ScheduleCalculateBlendShapeChangesPositionNormalJobs()
        {
            for (int blendShapeIndex = 0; blendShapeIndex < changedBlendShapes.Count; blendShapeIndex++)
            {
                changedBlendShapes[blendShapeIndex].ScheduleIncrementalValuePositionNormalCalculateJob(
                        _enableBoneBlendShapesBoneMovementBase, _enableBonePoseBlendShapesBoneMovementBase);
            }
        }

        protected void ScheduleCalculateBlendShapeChangesPositionNormalParallelJobs()
        {
            for (int blendShapeIndex = 0; blendShapeIndex < changedBlendShapes.Count; blendShapeIndex++)
            {
                changedBlendShapes[blendShapeIndex].ScheduleIncrementalValuePositionNormalCalculateJobs(
                        innerLoopBatchCount, _enableBoneBlendShapesBoneMovementBase, _enableBonePoseBlendShapesBoneMovementBase);
            }
        }

        protected void ScheduleCalculateBlendShapeChangesPositionNormalTangentJobs()
        {
            for (int blendShapeIndex = 0; blendShapeIndex < changedBlendShapes.Count; blendShapeIndex++)
            {
                changedBlendShapes[blendShapeIndex].ScheduleIncrementalValuePositionNormalTangentCalculateJob(
                        _enableBoneBlendShapesBoneMovementBase, _enableBonePoseBlendShapesBoneMovementBase);
            }
        }

        protected void ScheduleCalculateBlendShapeChangesPositionNormalTangentParallelJobs()
        {
            for (int blendShapeIndex = 0; blendShapeIndex < changedBlendShapes.Count; blendShapeIndex++)
            {
                changedBlendShapes[blendShapeIndex].ScheduleIncrementalValuePositionNormalTangentCalculateJobs(
                        innerLoopBatchCount, _enableBoneBlendShapesBoneMovementBase, _enableBonePoseBlendShapesBoneMovementBase);
            }
        }

        /// <summary>
        /// Finishes each shape by index over changedBlendShapes, so that list must stay the same
        /// between scheduling and this call for every scheduled shape to be finished.
        /// </summary>
        protected void FinishCalculateBlendShapeChangeJobs()
        {
            for (int blendShapeIndex = 0; blendShapeIndex < changedBlendShapes.Count; blendShapeIndex++)
            {
                changedBlendShapes[blendShapeIndex].FinishCalculateJob();
            }
        }

        /// <summary>
        /// Writes each changed shape into the shared per-bone delta arrays, the dirty markers and
        /// blendShapePositions. The flag is cleared first and set when any RunApply returns true.
        /// The loop never stops early, so every shape is applied even after one has reported a
        /// change. The normalize and bone steps read this flag afterwards.
        /// </summary>
        protected void ApplyBlendShapesPosition()
        {
            blendShapesChanged = false;
            for (int blendShapeIndex = 0; blendShapeIndex < changedBlendShapes.Count; blendShapeIndex++)
            {
                if (changedBlendShapes[blendShapeIndex].RunApply(boneBlendShapePositionDeltas,
                                                                 boneBlendShapeRotationDeltas,
                                                                 boneBlendShapeDirtyMarkers,
                                                                 bonePoseBlendShapePositionDeltas,
                                                                 bonePoseBlendShapeRotationDeltas,
                                                                 bonePoseBlendShapeDirtyMarkers,
                                                                 blendShapePositions,
                                                                 _enableBoneBlendShapesBoneMovementBase,
                                                                 _enableBonePoseBlendShapesBoneMovementBase))
                {
                    blendShapesChanged = true;
                }
            }
        }

        /// <summary>
        /// Same as ApplyBlendShapesPosition with rawBlendShapeNormals added; those raw normals are
        /// normalized later into a separate array.
        /// </summary>
        protected void ApplyBlendShapesPositionNormal()
        {
            blendShapesChanged = false;
            for (int blendShapeIndex = 0; blendShapeIndex < changedBlendShapes.Count; blendShapeIndex++)
            {
                if (changedBlendShapes[blendShapeIndex].RunApply(boneBlendShapePositionDeltas,
                                                                 boneBlendShapeRotationDeltas,
                                                                 boneBlendShapeDirtyMarkers,
                                                                 bonePoseBlendShapePositionDeltas,
                                                                 bonePoseBlendShapeRotationDeltas,
                                                                 bonePoseBlendShapeDirtyMarkers,
                                                                 blendShapePositions,
                                                                 rawBlendShapeNormals,
                                                                 _enableBoneBlendShapesBoneMovementBase,
                                                                 _enableBonePoseBlendShapesBoneMovementBase))
                {
                    blendShapesChanged = true;
                }
            }
        }

        /// <summary>
        /// Adds rawBlendShapeTangents; these raw normal and tangent buffers are the ones
        /// NormalizeBlendShapeNormalsTangents reads.
        /// </summary>
        protected void ApplyBlendShapesPositionNormalTangent()
        {
            blendShapesChanged = false;
            for (int blendShapeIndex = 0; blendShapeIndex < changedBlendShapes.Count; blendShapeIndex++)
            {
                if (changedBlendShapes[blendShapeIndex].RunApply(boneBlendShapePositionDeltas,
                                                                 boneBlendShapeRotationDeltas,
                                                                 boneBlendShapeDirtyMarkers,
                                                                 bonePoseBlendShapePositionDeltas,
                                                                 bonePoseBlendShapeRotationDeltas,
                                                                 bonePoseBlendShapeDirtyMarkers,
                                                                 blendShapePositions,
                                                                 rawBlendShapeNormals,
                                                                 rawBlendShapeTangents,
                                                                 _enableBoneBlendShapesBoneMovementBase,
                                                                 _enableBonePoseBlendShapesBoneMovementBase))
                {
                    blendShapesChanged = true;
                }
            }
        }

        /// <summary>
        /// Job counterpart of ApplyBlendShapesPosition over the NA-suffixed NativeArrays instead of
        /// the managed arrays. The jobs-based normalize and bone steps read these same
        /// NativeArrays, so within one pass the managed and native buffers must not be mixed.
        /// </summary>
        protected void RunApplyBlendShapesPositionJobs()
        {
            blendShapesChanged = false;
            for (int blendShapeIndex = 0; blendShapeIndex < changedBlendShapes.Count; blendShapeIndex++)
            {
                if (changedBlendShapes[blendShapeIndex].RunApplyPositionsJob(boneBlendShapePositionDeltasNA,
                                                                             boneBlendShapeRotationDeltasNA,
                                                                             boneBlendShapeDirtyMarkersNA,
                                                                             bonePoseBlendShapePositionDeltasNA,
                                                                             bonePoseBlendShapeRotationDeltasNA,
                                                                             bonePoseBlendShapeDirtyMarkersNA,
                                                                             blendShapePositionsNA,
                                                                             _enableBoneBlendShapesBoneMovementBase,
                                                                             _enableBonePoseBlendShapesBoneMovementBase))
                {
                    blendShapesChanged = true;
                }
            }
        }

        /// <summary>
        /// Adds rawBlendShapeNormalsNA, later read by the normalize jobs.
        /// </summary>
        protected void RunApplyBlendShapesPositionNormalJobs()
        {
            blendShapesChanged = false;
            for (int blendShapeIndex = 0; blendShapeIndex < changedBlendShapes.Count; blendShapeIndex++)
            {
                if (changedBlendShapes[blendShapeIndex].RunApplyPositionsNormalsJob(boneBlendShapePositionDeltasNA,
                                                                                    boneBlendShapeRotationDeltasNA,
                                                                                    boneBlendShapeDirtyMarkersNA,
                                                                                    bonePoseBlendShapePositionDeltasNA,
                                                                                    bonePoseBlendShapeRotationDeltasNA,
                                                                                    bonePoseBlendShapeDirtyMarkersNA,
                                                                                    blendShapePositionsNA,
                                                                                    rawBlendShapeNormalsNA,
                                                                                    _enableBoneBlendShapesBoneMovementBase,
                                                                                    _enableBonePoseBlendShapesBoneMovementBase))
                {
                    blendShapesChanged = true;
                }
            }
        }

        /// <summary>
        /// Adds rawBlendShapeTangentsNA alongside the normals for the tangent normalize jobs.
        /// </summary>
        protected void RunApplyBlendShapesPositionNormalTangentJobs()
        {
            blendShapesChanged = false;
            for (int blendShapeIndex = 0; blendShapeIndex < changedBlendShapes.Count; blendShapeIndex++)
            {
                if (changedBlendShapes[blendShapeIndex].RunApplyPositionsNormalsTangentsJob(boneBlendShapePositionDeltasNA,
                                                                                            boneBlendShapeRotationDeltasNA,
                                                                                            boneBlendShapeDirtyMarkersNA,
                                                                                            bonePoseBlendShapePositionDeltasNA,
                                                                                            bonePoseBlendShapeRotationDeltasNA,
                                                                                            bonePoseBlendShapeDirtyMarkersNA,
                                                                                            blendShapePositionsNA,
                                                                                            rawBlendShapeNormalsNA,
                                                                                            rawBlendShapeTangentsNA,
                                                                                            _enableBoneBlendShapesBoneMovementBase,
                                                                                            _enableBonePoseBlendShapesBoneMovementBase))
                {
                    blendShapesChanged = true;
                }
            }
        }

        /// <summary>
        /// Skipped when no shape reported a change, leaving the previous normalized normals in
        /// place. The raw array is never modified here; only normalized copies are written out.
        /// Example: raw (0, 2, 0) becomes (0, 1, 0), and a near-zero raw normal becomes the zero
        /// vector, as Vector3.normalized returns zero for tiny magnitudes.
        /// </summary>
        protected void NormalizeBlendShapeNormals()
        {
            if (blendShapesChanged == true)
            {
                for (int normalIndex = 0; normalIndex < rawBlendShapeNormals.Length; normalIndex++)
                {
                    normalizedBlendShapeNormals[normalIndex] = rawBlendShapeNormals[normalIndex].normalized;
                }
            }
        }

        protected void NormalizeBlendShapeNormalsTangents()
        {
            if (blendShapesChanged == true)
            {
                // The normal count bounds both arrays, so the tangent arrays must be at least as
                // long as the normal array.
                for (int normalIndex = 0; normalIndex < rawBlendShapeNormals.Length; normalIndex++)
                {
                    normalizedBlendShapeNormals[normalIndex] = rawBlendShapeNormals[normalIndex].normalized;
                    // The cast to Vector3 drops w and normalizes only xyz; the implicit conversion
                    // back to Vector4 sets w to 0, which the next line repairs.
                    normalizedBlendShapeTangents[normalIndex] = ((Vector3)rawBlendShapeTangents[normalIndex]).normalized;
                    // Restores w, which in Unity tangents holds the handedness sign. Example: raw
                    // (3, 0, 4, -1) ends as (0.6, 0, 0.8, -1).
                    normalizedBlendShapeTangents[normalIndex].w = rawBlendShapeTangents[normalIndex].w;
                }
            }
        }

        /// <summary>
        /// One job normalizes every normal; it is completed right after scheduling, so the
        /// normalized NativeArray is ready when this returns and no work overlaps with it.
        /// </summary>
        protected void RunNormalizeBlendShapeNormalsJob()
        {
            if (blendShapesChanged == true)
            {
                NormalizeVertexNormalsJob normalizeNormalsJob = new NormalizeVertexNormalsJob();

                normalizeNormalsJob.inNormals = rawBlendShapeNormalsNA;
                normalizeNormalsJob.outNormals = normalizedBlendShapeNormalsNA;

                JobHandle normalizeNormalsHandle = normalizeNormalsJob.Schedule();
                normalizeNormalsHandle.Complete();
            }
        }

        /// <summary>
        /// Parallel-for over every raw normal, completed immediately like the single-job variant.
        /// Example: 1000 normals with a batch count of 64 give 16 batches, the last holding 40
        /// indices.
        /// </summary>
        protected void RunNormalizeBlendShapeNormalsJobs()
        {
            if (blendShapesChanged == true)
            {
                NormalizeVertexNormalsParallelJob normalizeNormalsParallelJob = new NormalizeVertexNormalsParallelJob();

                normalizeNormalsParallelJob.inNormals = rawBlendShapeNormalsNA;
                normalizeNormalsParallelJob.outNormals = normalizedBlendShapeNormalsNA;

                JobHandle normalizeNormalsHandle = normalizeNormalsParallelJob.Schedule(rawBlendShapeNormalsNA.Length,
                                                                                        innerLoopBatchCount);
                normalizeNormalsHandle.Complete();
            }
        }

        /// <summary>
        /// Single job doing normals and tangents together, completed before returning.
        /// </summary>
        protected void RunNormalizeBlendShapeNormalsTangentsJob()
        {
            if (blendShapesChanged == true)
            {
                NormalizeVertexNormalsTangentsJob normalizeNormalsAndTangentsJob = new NormalizeVertexNormalsTangentsJob();

                normalizeNormalsAndTangentsJob.inNormals = rawBlendShapeNormalsNA;
                normalizeNormalsAndTangentsJob.outNormals = normalizedBlendShapeNormalsNA;
                normalizeNormalsAndTangentsJob.inTangents = rawBlendShapeTangentsNA;
                normalizeNormalsAndTangentsJob.outTangents = normalizedBlendShapeTangentsNA;

                JobHandle normalizeNormalsHandle = normalizeNormalsAndTangentsJob.Schedule();
                normalizeNormalsHandle.Complete();
            }
        }

        /// <summary>
        /// Parallel-for over the normal count for both normals and tangents, so the tangent arrays
        /// need at least that many entries.
        /// </summary>
        protected void RunNormalizeBlendShapeNormalsTangentsJobs()
        {
            if (blendShapesChanged == true)
            {
                NormalizeVertexNormalsTangentsParallelJob normalizeNormalsAndTangentsParallelJob = new NormalizeVertexNormalsTangentsParallelJob();

                normalizeNormalsAndTangentsParallelJob.inNormals = rawBlendShapeNormalsNA;
                normalizeNormalsAndTangentsParallelJob.outNormals = normalizedBlendShapeNormalsNA;
                normalizeNormalsAndTangentsParallelJob.inTangents = rawBlendShapeTangentsNA;
                normalizeNormalsAndTangentsParallelJob.outTangents = normalizedBlendShapeTangentsNA;

                JobHandle normalizeNormalsHandle = normalizeNormalsAndTangentsParallelJob.Schedule(
                        rawBlendShapeNormalsNA.Length, innerLoopBatchCount);
                normalizeNormalsHandle.Complete();
            }
        }

        /// <summary>
        /// CPU bone step. It runs only when the apply step reported a change or
        /// forceAdjustBonesFromBlendShapes was raised. Blend shape bones and pose bones are handled
        /// in two separate halves, each first scanning its own dirty markers. Bones are told about
        /// changes only when useBoneComponents is true.
        /// </summary>
        protected void AdjustBonesFromBlendShapes()
        {
            if (blendShapesChanged == true || forceAdjustBonesFromBlendShapes == true)
            {
                // Cleared before the work, so a forced adjust runs for one call only.
                forceAdjustBonesFromBlendShapes = false;
                // BLEND SHAPE BONES
                bool didBlendShapeBoneChange = false;
                // Early-exit scan: any set marker means an Apply step gave at least one bone new
                // deltas.
                for (int boneIndex = 0; boneIndex < boneBlendShapeDirtyMarkers.Length; boneIndex++)
                {
                    if (boneBlendShapeDirtyMarkers[boneIndex] == true)
                    {
                        didBlendShapeBoneChange = true;
                        break;
                    }
                }

                // With useBoneComponents false neither branch runs, and the dirty markers stay set
                // for a later call.
                if (didBlendShapeBoneChange == true && useBoneComponents == true)
                {
                    // Three separate loops: every bone gets its deltas and bind matrices before
                    // any bone computes its bind-local values, and all of those finish before any
                    // CompleteBoneBlendShapeSet. Merging the loops would interleave these stages
                    // across bones.
                    if (_enableBoneBlendShapesBoneMovement == true)
                    {
                        // TO TELL THE BONES ABOUT THE CHANGES
                        for (int boneIndex = 0; boneIndex < boneComponents.Length; boneIndex++)
                        {
                            Bone bone = boneComponents[boneIndex];
                            if (bone != null)
                            {
                                if (boneBlendShapeDirtyMarkers[boneIndex] == true)
                                {
                                    // this calls MovePosition which is also what we need to drive the transforms!
                                    bone.SetBoneBlendShape(boneBlendShapePositionDeltas[boneIndex],
                                                           boneBlendShapeRotationDeltas[boneIndex]);
                                    // Clearing right after applying consumes the delta once; a
                                    // later Apply has to mark the bone again.
                                    boneBlendShapeDirtyMarkers[boneIndex] = false;
                                }

                                // Runs for every non-null bone, dirty or not, so bones without new
                                // deltas still recompute their bind matrices in this pass.
                                bone.CalculateBoneBlendShapeBindMatrices(false);
                            }
                        }

                        for (int boneIndex = 0; boneIndex < boneComponents.Length; boneIndex++)
                        {
                            Bone bone = boneComponents[boneIndex];
                            if (bone != null)
                            {
                                // Second stage, started only after every bone's bind matrices were
                                // recalculated.
                                bone.CalculateBoneBlendShapeBindLocal();
                            }
                        }

                        for (int boneIndex = 0; boneIndex < boneComponents.Length; boneIndex++)
                        {
                            Bone bone = boneComponents[boneIndex];
                            if (bone != null)
                            {
                                // Final stage, after every bone has its bind-local values.
                                bone.CompleteBoneBlendShapeSet();
                            }
                        }
                    }
                    else
                    {
                        // Movement disabled: pending deltas are discarded by clearing the markers
                        // without telling any bone. The bound is boneComponents.Length, so the
                        // marker array must be at least that long.
                        for (int boneIndex = 0; boneIndex < boneComponents.Length; boneIndex++)
                        {
                            boneBlendShapeDirtyMarkers[boneIndex] = false;
                        }
                    }
                }


                // POSE BONES
                didBlendShapeBoneChange = false;
                // Pose bones have their own marker array and are checked independently of the
                // blend shape bones above.
                for (int boneIndex = 0; boneIndex < bonePoseBlendShapeDirtyMarkers.Length; boneIndex++)
                {
                    if (bonePoseBlendShapeDirtyMarkers[boneIndex] == true)
                    {
                        didBlendShapeBoneChange = true;
                        break;
                    }
                }

                if (didBlendShapeBoneChange == true && useBoneComponents == true)
                {
                    // Pose bones only receive their deltas; unlike blend shape bones they get no
                    // bind-matrix or bind-local passes.
                    if (_enableBonePoseBlendShapesBoneMovement == true)
                    {
                        // TO TELL THE BONES ABOUT THE CHANGES
                        for (int boneIndex = 0; boneIndex < boneComponents.Length; boneIndex++)
                        {
                            Bone bone = boneComponents[boneIndex];
                            if (bone != null && bonePoseBlendShapeDirtyMarkers[boneIndex] == true)
                            {
                                // this calls MovePosition which is also what we need to drive the transforms!
                                bone.SetBonePoseBlendShape(bonePoseBlendShapePositionDeltas[boneIndex],
                                                           bonePoseBlendShapeRotationDeltas[boneIndex]);
                                bonePoseBlendShapeDirtyMarkers[boneIndex] = false;
                            }
                        }
                    }
                    else
                    {
                        for (int boneIndex = 0; boneIndex < boneComponents.Length; boneIndex++)
                        {
                            bonePoseBlendShapeDirtyMarkers[boneIndex] = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Jobs counterpart of AdjustBonesFromBlendShapes over the NA buffers. For blend shape
        /// bones the bind-matrix and bind-local math runs as two jobs with Run, which executes each
        /// one on the calling thread in order. The bone components are then updated from the job
        /// results. Pose bones are handled as in the CPU version.
        /// </summary>
        protected void RunAdjustBonesFromBlendShapesJobs()
        {
            if (blendShapesChanged == true || forceAdjustBonesFromBlendShapes == true)
            {
                forceAdjustBonesFromBlendShapes = false;
                // BLEND SHAPE BONES
                bool didBlendShapeBoneChange = false;
                // Same early-exit marker scan as the CPU path, on the native markers.
                for (int boneIndex = 0; boneIndex < boneBlendShapeDirtyMarkersNA.Length; boneIndex++)
                {
                    if (boneBlendShapeDirtyMarkersNA[boneIndex] == true)
                    {
                        didBlendShapeBoneChange = true;
                        break;
                    }
                }

                // The two jobs run whenever a marker is set and useBoneComponents is true, even
                // when bone movement is disabled; only the push into the components depends on
                // that flag.
                if (didBlendShapeBoneChange == true && useBoneComponents == true)
                {
                    BoneBlendShapeCalculateBindMatricesJob boneblendShapeAdjustBonesBindMatricesJob = new BoneBlendShapeCalculateBindMatricesJob();
                    boneblendShapeAdjustBonesBindMatricesJob.boneBlendShapeDirtyMarkers = boneBlendShapeDirtyMarkersNA;
                    // The crossed names match InitBones, which stores each bone's
                    // InverseBoneBlendShapeBindMatrix in bindPoseMatricesNA and its
                    // BoneBlendShapeBindMatrix in inverseBindPoseMatricesNA, so the job's
                    // boneBlendShapeBindMatrices field receives the BoneBlendShapeBindMatrix
                    // values.
                    boneblendShapeAdjustBonesBindMatricesJob.boneBlendShapeBindMatrices = inverseBindPoseMatricesNA;
                    boneblendShapeAdjustBonesBindMatricesJob.inverseBoneBlendShapeBindMatrices = bindPoseMatricesNA;
                    boneblendShapeAdjustBonesBindMatricesJob.bindPositions = bindPositionsNA;
                    boneblendShapeAdjustBonesBindMatricesJob.bindRotationsXYZ = bindRotationsXYZNA;
                    boneblendShapeAdjustBonesBindMatricesJob.boneBlendShapePositionDeltas = boneBlendShapePositionDeltasNA;
                    boneblendShapeAdjustBonesBindMatricesJob.boneBlendShapeRotationDeltas = boneBlendShapeRotationDeltasNA;

                    boneblendShapeAdjustBonesBindMatricesJob.Run();

                    // Runs after the bind-matrix job and gets the same two matrix arrays, so it
                    // sees what that job left in them; boneParentIndicesNA comes from InitBones.
                    BoneBlendShapeCalculateBindLocalJob boneblendShapeAdjustBonesBindLocalJob = new BoneBlendShapeCalculateBindLocalJob();
                    boneblendShapeAdjustBonesBindLocalJob.boneBlendShapeDirtyMarkers = boneBlendShapeDirtyMarkersNA;
                    boneblendShapeAdjustBonesBindLocalJob.bindLocalPositions = bindLocalPositionsNA;
                    boneblendShapeAdjustBonesBindLocalJob.bindLocalRotations = bindLocalRotationsNA;
                    boneblendShapeAdjustBonesBindLocalJob.inverseBindLocalRotations = inverseBindLocalRotationsNA;
                    boneblendShapeAdjustBonesBindLocalJob.boneBlendShapeBindMatrices = inverseBindPoseMatricesNA;
                    boneblendShapeAdjustBonesBindLocalJob.inverseBoneBlendShapeBindMatrices = bindPoseMatricesNA;
                    boneblendShapeAdjustBonesBindLocalJob.boneParentIndices = boneParentIndicesNA;

                    boneblendShapeAdjustBonesBindLocalJob.Run();
                    if (_enableBoneBlendShapesBoneMovement == true)
                    {
                        // TO TELL THE BONES ABOUT THE CHANGES
                        for (int boneIndex = 0; boneIndex < boneComponents.Length; boneIndex++)
                        {
                            if (boneBlendShapeDirtyMarkersNA[boneIndex] == true)
                            {
                                Bone bone = boneComponents[boneIndex];
                                if (bone != null)
                                {
                                    bone.CaptureSaveAnglesDegrees();
                                }
                            }
                        }

                        for (int boneIndex = 0; boneIndex < boneComponents.Length; boneIndex++)
                        {
                            if (boneBlendShapeDirtyMarkersNA[boneIndex] == true)
                            {
                                Bone bone = boneComponents[boneIndex];
                                if (bone != null)
                                {
                                    // Passes this bone's job results to the component: the deltas,
                                    // the recomputed bind-local position and rotation, and the
                                    // bindPoseMatricesNA entry, which after the swap in InitBones
                                    // holds the inverse blend shape bind matrix.
                                    bone.ExternalSetBoneBlendShapeSet(

                                                           boneBlendShapePositionDeltasNA[boneIndex],
                                                           boneBlendShapeRotationDeltasNA[boneIndex],
                                                           bindLocalPositionsNA[boneIndex],
                                                           bindLocalRotationsNA[boneIndex],
                                                           bindPoseMatricesNA[boneIndex]);
                                }

                                // Cleared even when the component is null, unlike the CPU path,
                                // where a null bone's marker stays set in this branch.
                                boneBlendShapeDirtyMarkersNA[boneIndex] = false;
                            }
                        }
                    }
                    else
                    {
                        for (int boneIndex = 0; boneIndex < boneComponents.Length; boneIndex++)
                        {
                            boneBlendShapeDirtyMarkersNA[boneIndex] = false;
                        }
                    }
                }

                // POSE BONES
                didBlendShapeBoneChange = false;
                // Pose-bone half, identical in logic to the CPU version but on the native markers
                // and deltas.
                for (int boneIndex = 0; boneIndex < bonePoseBlendShapeDirtyMarkersNA.Length; boneIndex++)
                {
                    if (bonePoseBlendShapeDirtyMarkersNA[boneIndex] == true)
                    {
                        didBlendShapeBoneChange = true;
                        break;
                    }
                }

                if (didBlendShapeBoneChange == true && useBoneComponents == true)
                {
                    if (_enableBonePoseBlendShapesBoneMovement == true)
                    {
                        // TO TELL THE BONES ABOUT THE CHANGES
                        for (int boneIndex = 0; boneIndex < boneComponents.Length; boneIndex++)
                        {
                            Bone bone = boneComponents[boneIndex];
                            if (bone != null && bonePoseBlendShapeDirtyMarkersNA[boneIndex] == true)
                            {
                                // this calls MovePosition which is also what we need to drive the transforms!
                                bone.SetBonePoseBlendShape(bonePoseBlendShapePositionDeltasNA[boneIndex],
                                                           bonePoseBlendShapeRotationDeltasNA[boneIndex]);
                                bonePoseBlendShapeDirtyMarkersNA[boneIndex] = false;
                            }
                        }
                    }
                    else
                    {
                        for (int boneIndex = 0; boneIndex < boneComponents.Length; boneIndex++)
                        {
                            bonePoseBlendShapeDirtyMarkersNA[boneIndex] = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Per-frame entry point. The condition parses as _useBlendShapes &amp;&amp;
        /// (_doBlendShapes | force) because | binds tighter than &amp;&amp;, so force can stand in
        /// for _doBlendShapes but never for _useBlendShapes. Example: _useBlendShapes false with
        /// force true evaluates to false and nothing runs.
        /// </summary>
        protected void CalculateBlendShapes(bool force = false)
        {
            if (_useBlendShapes == true && _doBlendShapes | force)
            {
                // An option other than the handled ones does nothing, not even
                // ResetChangedBlendShapes.
                switch (ValidatedProcessOption)
                {
                    case Structs.ProcessOption.UsingMonobehavior:
                        {
                            // Normals are processed only when both the setting and the mesh allow
                            // it, and tangents are checked only inside that branch, so tangents
                            // without normals fall back to the position-only path.
                            if (_skinNormals == true && MeshHasNormals == true)
                            {
                                if (_skinTangents == true && MeshHasTangents == true)
                                {
                                    CalculateBlendShapeChangesPositionNormalTangent();
                                    ApplyBlendShapesPositionNormalTangent();
                                    NormalizeBlendShapeNormalsTangents();
                                }
                                else
                                {
                                    CalculateBlendShapeChangesPositionNormal();
                                    ApplyBlendShapesPositionNormal();
                                    NormalizeBlendShapeNormals();
                                }
                            }
                            else
                            {
                                CalculateBlendShapeChangesPosition();
                                ApplyBlendShapesPosition();
                            }

                            // Runs after apply and normalize because it depends on
                            // blendShapesChanged and the dirty markers written by the apply step.
                            AdjustBonesFromBlendShapes();

                            // Called only after every step that iterates changedBlendShapes in
                            // this branch.
                            ResetChangedBlendShapes();
                            break;
                        }
                    // Same order with the synchronous job variants and the single-job normalize;
                    // nothing is scheduled, so no Finish step is needed.
                    case Structs.ProcessOption.UsingJobs:
                        {
                            if (_skinNormals == true && MeshHasNormals == true)
                            {
                                if (_skinTangents == true && MeshHasTangents == true)
                                {
                                    RunCalculateBlendShapeChangesPositionNormalTangentJobs();
                                    RunApplyBlendShapesPositionNormalTangentJobs();
                                    RunNormalizeBlendShapeNormalsTangentsJob();
                                }
                                else
                                {
                                    RunCalculateBlendShapeChangesPositionNormalJobs();
                                    RunApplyBlendShapesPositionNormalJobs();
                                    RunNormalizeBlendShapeNormalsJob();
                                }
                            }
                            else
                            {
                                RunCalculateBlendShapeChangesPositionJobs();
                                RunApplyBlendShapesPositionJobs();
                            }

                            RunAdjustBonesFromBlendShapesJobs();

                            ResetChangedBlendShapes();

                            break;
                        }
                    // Parallel and Burst options share one path: calculate jobs are scheduled and
                    // then finished. The apply jobs that follow are the same Run variants the
                    // UsingJobs path uses, and normalization uses the parallel-for jobs.
                    case Structs.ProcessOption.UsingParallelJobs:
                    case Structs.ProcessOption.UsingBurstJobs:
                        {
                            if (_skinNormals == true && MeshHasNormals == true)
                            {
                                if (_skinTangents == true && MeshHasTangents == true)
                                {

                                    ScheduleCalculateBlendShapeChangesPositionNormalTangentJobs();
                                    // Has to come before the apply jobs, which consume the
                                    // scheduled calculations.
                                    FinishCalculateBlendShapeChangeJobs();

                                    RunApplyBlendShapesPositionNormalTangentJobs();
                                    RunNormalizeBlendShapeNormalsTangentsJobs();
                                }
                                else
                                {
                                    ScheduleCalculateBlendShapeChangesPositionNormalJobs();
                                    FinishCalculateBlendShapeChangeJobs();

                                    RunApplyBlendShapesPositionNormalJobs();
                                    RunNormalizeBlendShapeNormalsJobs();
                                }
                            }
                            else
                            {
                                ScheduleCalculateBlendShapeChangesPositionJobs();
                                FinishCalculateBlendShapeChangeJobs();

                                RunApplyBlendShapesPositionJobs();
                            }

                            // Same bone step as UsingJobs, reading the native markers the apply
                            // jobs set.
                            RunAdjustBonesFromBlendShapesJobs();

                            ResetChangedBlendShapes();
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Prepares per-bone state from bones and the mesh bind poses; nothing happens when either
        /// is null. Managed arrays are created in both modes. In play mode, Bone components are
        /// bound and copied into persistent NativeArrays and a TransformAccessArray for the job
        /// paths. Outside play mode only the component array is filled, with no native allocation.
        /// </summary>
        protected void InitBones()
        {
            if (bones != null && skinnedMesh != null)
            {
                boneComponents = new Bone[bones.Length];
                bindPoseMatrices = skinnedMesh.bindposes;

                boneChangeMatrices = new Matrix4x4[bones.Length];

                boneChangeDQs = new DualQuaternion[bones.Length];

                // Allocator.Persistent arrays are not released automatically and have to be
                // disposed explicitly when no longer needed.
                if (Application.isPlaying == true)
                {
                    boneRotationOrdersNA = new NativeArray<QuaternionUtilities.RotationOrder>(bones.Length, Allocator.Persistent);
                    // Built from the same bones array, so its order matches the per-bone index
                    // used by every NativeArray here.
                    boneTransformAccessArray = new TransformAccessArray(bones);

                    boneParentIndicesNA = new NativeArray<int>(bones.Length, Allocator.Persistent);
                    // Both matrix arrays start as copies of the mesh bind poses, and the loop
                    // below overwrites an entry only when the bone has a component, so a bone
                    // without one keeps the mesh bind pose in both. The length-created arrays are
                    // zero-filled by default, so their entries stay zero for such a bone.
                    bindPoseMatricesNA = new NativeArray<Matrix4x4>(bindPoseMatrices, Allocator.Persistent);
                    inverseBindPoseMatricesNA = new NativeArray<Matrix4x4>(bindPoseMatrices, Allocator.Persistent);

                    bindPositionsNA = new NativeArray<Vector3>(bones.Length, Allocator.Persistent);
                    bindRotationsXYZNA = new NativeArray<Vector3>(bones.Length, Allocator.Persistent);
                    bindLocalPositionsNA = new NativeArray<Vector3>(bones.Length, Allocator.Persistent);
                    bindLocalRotationsNA = new NativeArray<Quaternion>(bones.Length, Allocator.Persistent);
                    inverseBindLocalRotationsNA = new NativeArray<Quaternion>(bones.Length, Allocator.Persistent);

                    boneChangeMatricesNA = new NativeArray<Matrix4x4>(bones.Length, Allocator.Persistent);
                    boneChangeDQsNA = new NativeArray<DualQuaternion>(bones.Length, Allocator.Persistent);

                    boneCurrentMatricesNA = new NativeArray<Matrix4x4>(bones.Length, Allocator.Persistent);
                    boneCurrentLocalRotationsNA = new NativeArray<Quaternion>(bones.Length, Allocator.Persistent);
                    boneChangeAnglesNA = new NativeArray<Vector3>(bones.Length, Allocator.Persistent);

                    for (int i = 0; i < bones.Length; i++)
                    {
                        boneComponents[i] = bones[i].GetComponent<Bone>();
                        // A Bone is added only when useBoneComponents is set; otherwise the entry
                        // stays null, and every null check in the bone steps skips it.
                        if (useBoneComponents && boneComponents[i] == null)
                        {
                            boneComponents[i] = bones[i].gameObject.AddComponent<Bone>();
                        }
                        if (boneComponents[i] != null)
                        {
                            // Binding happens before the bind values below are copied, so the
                            // copies come from a bound component.
                            if (boneComponents[i].IsBound == false)
                            {
                                boneComponents[i].Bind();
                            }
                            boneRotationOrdersNA[i] = boneComponents[i].ResolvedRotationOrder;


                            // These are swapped here
                            // On initial birth bind poses and inverse bind poses have been swapped and we correct for them here
                            // bind pose should really be the default location / neutral state of the bones that we'll be driving
                            // and inverse bind pose to return from the bind pose back into their default locations (all this is just reverse of all this matrix math)
                            bindPoseMatricesNA[i] = boneComponents[i].InverseBoneBlendShapeBindMatrix;
                            inverseBindPoseMatricesNA[i] = boneComponents[i].BoneBlendShapeBindMatrix;

                            // Bind values are copied once here; the job path reads these
                            // NativeArray copies rather than the components.
                            bindPositionsNA[i] = boneComponents[i].BindPosition;
                            bindRotationsXYZNA[i] = boneComponents[i].BindRotationXYZ;
                            bindLocalPositionsNA[i] = boneComponents[i].BoneBlendShapeBindLocalPosition;
                            bindLocalRotationsNA[i] = boneComponents[i].BoneBlendShapeBindLocalRotation;
                            inverseBindLocalRotationsNA[i] = boneComponents[i].InverseBoneBlendShapeBindLocalRotation;
                        }
                        // Identity stands for no change yet and is set for every bone, with or
                        // without a component.
                        boneChangeMatrices[i] = Matrix4x4.identity;

                        boneCurrentLocalRotationsNA[i] = Quaternion.identity;
                    }

                    // Second pass, run once every component exists, so a parent later in the list
                    // can still be found. Each bone's ParentBone is compared with every component,
                    // quadratic in bone count, and the first match's index is stored.
                    for (int boneIndex = 0; boneIndex < bones.Length; boneIndex++)
                    {
                        if (boneComponents[boneIndex] != null)
                        {
                            bool found = false;
                            for (int potentialParentBoneIndex = 0; potentialParentBoneIndex < bones.Length; potentialParentBoneIndex++)
                            {
                                if (boneComponents[boneIndex].ParentBone == boneComponents[potentialParentBoneIndex])
                                {
                                    boneParentIndicesNA[boneIndex] = potentialParentBoneIndex;
                                    found = true;
                                    break;
                                }
                            }

                            // When no entry of boneComponents equals ParentBone, -1 is stored, the
                            // same value used for bones without a component.
                            if (found == false)
                            {
                                boneParentIndicesNA[boneIndex] = -1;
                            }
                        }
                        else
                        {
                            boneParentIndicesNA[boneIndex] = -1;
                        }
                    }

                    // Marks the native arrays as allocated; it is set only on the play mode path.
                    _didInitBonesNA = true;
                }
                else
                {
                    // Outside play mode no Bone is added and nothing native is allocated.
                    // ClearBoneBlendShape is called on each existing component, and an unbound one
                    // is removed from boneComponents so the null checks in the bone steps skip it.
                    for (int i = 0; i < bones.Length; i++)
                    {
                        boneComponents[i] = bones[i].GetComponent<Bone>();
                        if (boneComponents[i] != null)
                        {
                            boneComponents[i].ClearBoneBlendShape();
                            if (boneComponents[i].IsBound == false)
                            {
                                boneComponents[i] = null;
                            }
                        }

                        boneChangeMatrices[i] = Matrix4x4.identity;
                    }
                }
            }
        }
    }
}
