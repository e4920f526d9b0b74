/*
 * Holds one blend shape taken from a slot in a data bank. It turns the shape's stored per-vertex,
 * per-bone and per-bone-pose deltas into weighted offsets and adds them onto output arrays owned
 * by the caller. Three weights track progress: SetValue records the requested weight, a calculate
 * pass fills the calculated buffers and records _calculatedValue, and an apply pass adds those
 * buffers onto the outputs and records _appliedValue; each pass returns false when its weight
 * already equals the set value. Every stage has a managed form on plain arrays and a job form on
 * native copies, which InitRuntime allocates in play mode and Dispose releases. Shapes can also
 * drive one another: a change to SetValue pushes scaled values out through
 * SetOtherBlendShapeValue, and a linked shape recomputes its own value whenever its primary or
 * secondary controller raises SetValueChanged.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace UltimateSkin
{
	/// <summary>
	/// Job-based passes need InitRuntime to have run in play mode, and Dispose must follow, because
	/// persistent native allocations are released only by an explicit Dispose. Instances sort by
	/// uid through CompareTo.
	/// </summary>
	[Serializable]
	public class UltimateBlendShape : IDisposable, IComparable
	{
		/// <summary>
		/// Raised by Dispose after the native buffers are freed, with the disposed shape as its
		/// argument.
		/// </summary>
		public delegate void DisposedDelegate(UltimateBlendShape ultimateBlendShape);

		/// <summary>
		/// The receiver resolves the target shape from the ids. This class never looks it up
		/// itself.
		/// </summary>
		public delegate void SetOtherBlendShapeValueDelegate(string blendShapeLongId, string blendShapeId, float newValue);

		/// <summary>
		/// Carries the shape and its new, already clamped set value. Linked shapes subscribe
		/// ControlledByChanged to it.
		/// </summary>
		public delegate void SetValueChangedDelegate(UltimateBlendShape blendShape, float newValue);

		/// <summary>
		/// Source of this shape's data. Together with _dataBankSlot it picks the entry that
		/// InitTransient reads, and every derived property and array is rebuilt from that entry.
		/// </summary>
		[SerializeField]
		protected UltimateBlendShapeDataBank _dataBank;

		/// <summary>
		/// Index into the bank's blendShapesData. A slot at or past the list's count leaves the
		/// shape invalid instead of throwing.
		/// </summary>
		[SerializeField]
		protected int _dataBankSlot;

		/// <summary>
		/// Copied from the data on each successful init. An invalid slot does not clear it, so it
		/// keeps the last name read.
		/// </summary>
		[SerializeField]
		protected string _name;

		/// <summary>
		/// Compared with the slot's current uid on each init to detect that the slot now holds a
		/// different shape. It is also the sort key for CompareTo.
		/// </summary>
		[SerializeField]
		protected string _uid;

		/// <summary>
		/// Native copy of the source vertex deltas that the jobs read. It is allocated only in play
		/// mode, and only for non-lite shapes with a nonempty vertex list.
		/// </summary>
		protected NativeArray<UltimateBlendShapeVertexDeltas> vertexDeltasNA;

		/// <summary>
		/// Lite counterpart of vertexDeltasNA, allocated under the same conditions for lite shapes.
		/// </summary>
		protected NativeArray<UltimateBlendShapeVertexDeltasLite> vertexDeltasLiteNA;

		/// <summary>
		/// Managed result buffer for non-lite shapes. InitTransient fills its vertex indices once,
		/// each managed calculate overwrites its delta fields, and the managed RunApply overloads
		/// read it.
		/// </summary>
		protected UltimateBlendShapeVertexDeltas[] calculatedVertexDeltas;

		/// <summary>
		/// Lite counterpart of calculatedVertexDeltas, holding an index and a position delta per
		/// entry.
		/// </summary>
		protected UltimateBlendShapeVertexDeltasLite[] calculatedVertexDeltasLite;

		/// <summary>
		/// Native result buffer for the non-lite jobs. It is built from calculatedVertexDeltas, so
		/// it starts with the same vertex indices.
		/// </summary>
		protected NativeArray<UltimateBlendShapeVertexDeltas> calculatedVertexDeltasNA;

		/// <summary>
		/// Native result buffer for the lite jobs, built from calculatedVertexDeltasLite.
		/// </summary>
		protected NativeArray<UltimateBlendShapeVertexDeltasLite> calculatedVertexDeltasLiteNA;

		/// <summary>
		/// Native copy of the source bone deltas, allocated when the bone list is nonempty and
		/// released when _createdBoneDeltaNA is set.
		/// </summary>
		protected NativeArray<UltimateBlendShapeBoneDeltas> boneDeltasNA;

		/// <summary>
		/// Managed bone result buffer. Indices are filled by InitTransient, while position and
		/// rotation deltas are written by the managed calculates.
		/// </summary>
		protected UltimateBlendShapeBoneDeltas[] calculatedBoneDeltas;

		/// <summary>
		/// Native bone result buffer used by the bone jobs and ApplyDeltasToBoneJob.
		/// </summary>
		protected NativeArray<UltimateBlendShapeBoneDeltas> calculatedBoneDeltasNA;

		/// <summary>
		/// Native copy of the source bone-pose deltas. It shares the bone element type, so the same
		/// bone job type serves both lists.
		/// </summary>
		protected NativeArray<UltimateBlendShapeBoneDeltas> bonePoseDeltasNA;

		/// <summary>
		/// Managed bone-pose result buffer, read by the managed RunApply overloads into the pose
		/// output arrays.
		/// </summary>
		protected UltimateBlendShapeBoneDeltas[] calculatedBonePoseDeltas;

		/// <summary>
		/// Native bone-pose result buffer, released by Dispose when _createdBonePoseDeltaNA is set.
		/// </summary>
		protected NativeArray<UltimateBlendShapeBoneDeltas> calculatedBonePoseDeltasNA;

		/// <summary>
		/// Set only in play mode once native buffers exist. Dispose and
		/// ResetCalculatedAndAppliedValues use it to decide whether native memory is touched.
		/// </summary>
		protected bool _runtimeWasInit;

		/// <summary>
		/// Records that the bone native pair was allocated. Dispose frees the pair only when this
		/// is set and then clears it, so a later Dispose does not release the pair again.
		/// </summary>
		protected bool _createdBoneDeltaNA;

		/// <summary>
		/// Same role as _createdBoneDeltaNA for the bone-pose native pair.
		/// </summary>
		protected bool _createdBonePoseDeltaNA;

		/// <summary>
		/// Linked shapes add ControlledByDisposed or ControlledBySecondaryDisposed here, so they
		/// drop the link when this shape is disposed.
		/// </summary>
		public DisposedDelegate OnDisposed;

		/// <summary>
		/// The requested weight. It is serialized, and InitTransient zeroes it only when the slot's
		/// uid differs from the stored one.
		/// </summary>
		[SerializeField]
		protected float _setValue;

		/// <summary>
		/// Raised by the SetValue setter on a change, by InitTransient when the stored weight is
		/// reset, and by ResetCalculatedAndAppliedValues when work becomes pending.
		/// </summary>
		public SetValueChangedDelegate SetValueChanged;

		/// <summary>
		/// Assigned by the owner. While it is null, the SetValue setter skips the push to
		/// controlled shapes entirely.
		/// </summary>
		public SetOtherBlendShapeValueDelegate SetOtherBlendShapeValue;

		/// <summary>
		/// Stops this shape from pushing values to the shapes it drives and from reacting to its
		/// controllers. SetValueChanged still fires.
		/// </summary>
		public bool tempDisableFormulas;

		/// <summary>
		/// Weight the calculated buffers currently represent. Calculate passes compare against it
		/// and skip when it equals the set value.
		/// </summary>
		protected float _calculatedValue;

		/// <summary>
		/// Weight last added to the output arrays. Apply passes compare against it and skip when it
		/// equals the set value.
		/// </summary>
		protected float _appliedValue;

		/// <summary>
		/// Primary controller whose set value feeds this shape through
		/// ControlledByBlendShapeFormula. LinkControlledBy sets it and UnlinkControlledBy clears
		/// it.
		/// </summary>
		protected UltimateBlendShape controlledBy;

		/// <summary>
		/// Secondary controller, combined with the primary term as the secondary formula's type
		/// selects. Its link is managed independently of the primary one.
		/// </summary>
		protected UltimateBlendShape controlledBySecondary;

		/// <summary>
		/// True from scheduling a vertex job until FinishCalculateJob completes it. Every Schedule
		/// method refuses to start while it is set.
		/// </summary>
		protected bool calculateJobScheduled;

		/// <summary>
		/// Handle of the pending vertex job, completed by FinishCalculateJob.
		/// </summary>
		protected JobHandle calculateJobHandle;

		/// <summary>
		/// Pending flag of the bone-delta job. FinishCalculateJob completes that job independently
		/// of the vertex job.
		/// </summary>
		protected bool calculateJob2Scheduled;

		protected JobHandle calculateJob2Handle;

		/// <summary>
		/// Pending flag of the bone-pose job, handled the same way as the bone job.
		/// </summary>
		protected bool calculateJob3Scheduled;

		protected JobHandle calculateJob3Handle;

		/// <summary>
		/// Captured when jobs are scheduled and written to _calculatedValue by FinishCalculateJob.
		/// </summary>
		protected float setValueAtCalculateJobStart;

		/// <summary>
		/// Used when shapes are sorted. Two shapes with equal uids compare as 0.
		/// </summary>
		public int CompareTo(object obj)
		{
			// Shapes are ordered by uid, and a null argument sorts before any shape.
			if (obj == null)
			{
				return 1;
			}
			UltimateBlendShape ultimateBlendShape = (UltimateBlendShape)obj;
			if (ultimateBlendShape != null)
			{
				// string.CompareTo compares with the current culture's rules, so the order follows
				// that culture.
				return _uid.CompareTo(ultimateBlendShape._uid);
			}
			throw new ArgumentException("Object is not a UltimateBlendShape");
		}

		public UltimateBlendShapeDataBank DataBank => _dataBank;

		public string Name => _name;

		public string Uid => _uid;

		/// <summary>
		/// Id, LongId, DisplayName, Region and Group read through Data and give null while the
		/// shape is invalid, because InitTransient leaves Data null in that case.
		/// </summary>
		public string Id => Data?.Id;

		public string LongId => Data?.LongId;

		public string DisplayName => Data?.DisplayName;

		/// <summary>
		/// Reads the bank directly, so it can be non-null even when the slot is out of range and
		/// Data is null.
		/// </summary>
		public string Creator => _dataBank?.creator;

		public string Region => Data?.Region;

		public string Group => Data?.Group;

		/// <summary>
		/// Copied from data by InitTransient. InitRuntime assigns it to SetValue, and
		/// ControlledByChanged uses it as the base of every formula.
		/// </summary>
		public float DefaultValue { get; protected set; }

		/// <summary>
		/// Min and Max take effect only in the SetValue setter and only while Clamped is true.
		/// InitTransient overwrites them from data on every init.
		/// </summary>
		public float Min { get; set; }

		public float Max { get; set; }

		public bool Clamped { get; set; }

		public bool Visible { get; set; }

		/// <summary>
		/// True only when the bank, its list and the slot all exist. Every calculate and apply pass
		/// returns false while it is false.
		/// </summary>
		public bool Valid { get; protected set; }

		/// <summary>
		/// Selects which vertex arrays are used. Lite entries carry only position deltas, so normal
		/// and tangent outputs are left untouched for lite shapes.
		/// </summary>
		public bool IsLite { get; protected set; }

		/// <summary>
		/// The bank entry for this slot, assigned by InitTransient. The calculate passes read its
		/// source deltas and the SetValue setter reads its formulas.
		/// </summary>
		public UltimateBlendShapeData Data { get; protected set; }

		/// <summary>
		/// True only when the vertex array matching IsLite exists and is nonempty. It gates native
		/// allocation, buffer clearing and every vertex loop.
		/// </summary>
		public bool HasVertexDeltas { get; protected set; }

		/// <summary>
		/// HasBoneDeltas and HasBonePoseDeltas follow the same rule for the two bone lists: set
		/// only for a nonempty array.
		/// </summary>
		public bool HasBoneDeltas { get; protected set; }

		public bool HasBonePoseDeltas { get; protected set; }

		/// <summary>
		/// True when the data lists at least one shape this one drives. The SetValue setter then
		/// pushes a value to each of them.
		/// </summary>
		public bool HasControlOtherBlendShapeFormulas { get; protected set; }

		/// <summary>
		/// True when a primary formula with a nonempty target id exists. InitTransient sets
		/// ControlledByNeedsLink at the same time.
		/// </summary>
		public bool HasControlledByBlendShapeFormula { get; protected set; }

		public bool HasControlledBySecondaryBlendShapeFormula { get; protected set; }

		/// <summary>
		/// These two formula properties read through Data and are re-read on every
		/// ControlledByChanged call, so they reflect the current data.
		/// </summary>
		public UltimateBlendShapeData.MultiplierBlendShapeFormula ControlledByBlendShapeFormula => Data?.ControlledByBlendShapeFormula;

		public UltimateBlendShapeData.SecondaryMultiplierBlendShapeFormula ControlledBySecondaryBlendShapeFormula => Data?.ControlledBySecondaryBlendShapeFormula;

		/// <summary>
		/// Returns true as soon as any component is nonzero. An empty array gives false.
		/// </summary>
		public static bool CheckIfPositionDeltasValid(Vector3[] positionDeltas)
		{
			// positionDeltas must not be null, because the Length read would throw. The loop stops
			// at the first vector with any nonzero component.
			bool result = false;
			for (int i = 0; i < positionDeltas.Length; i++)
			{
				if (positionDeltas[i].x != 0f || positionDeltas[i].y != 0f || positionDeltas[i].z != 0f)
				{
					result = true;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Fields start at their defaults here, and SetValueChanged has no listeners yet. A weight
		/// reset inside InitTransient therefore notifies no one at construction.
		/// </summary>
		public UltimateBlendShape(UltimateBlendShapeDataBank blendShapeDataBank, int blendShapeDataBankSlot)
		{
			_dataBank = blendShapeDataBank;
			_dataBankSlot = blendShapeDataBankSlot;
			InitTransient();
		}

		/// <summary>
		/// Rebuilds everything derived from the bank slot without touching native memory, so it
		/// also serves in the editor. It first clears every flag and Data, so an invalid slot
		/// leaves the shape with Valid false and no data. It may run again on a shape that is
		/// already initialised: managed result arrays are kept when their lengths still match.
		/// </summary>
		protected void InitTransient()
		{
			Data = null;
			HasVertexDeltas = false;
			HasBoneDeltas = false;
			HasBonePoseDeltas = false;
			HasControlOtherBlendShapeFormulas = false;
			HasControlledByBlendShapeFormula = false;
			HasControlledBySecondaryBlendShapeFormula = false;
			Valid = false;
			// Checks that the bank, its list and the slot all exist before indexing. Any failure
			// leaves Valid false.
			if (_dataBank != null && _dataBank.blendShapesData != null && _dataBank.blendShapesData.Count > _dataBankSlot)
			{
				Data = _dataBank.blendShapesData[_dataBankSlot];
				// A different uid means the slot now holds another shape, so the stored weight is
				// reset rather than carried over. This also happens on the first init, while _uid
				// is still unset.
				if (_uid != Data.Uid)
				{
					_setValue = 0f;
					SetValueChanged?.Invoke(this, 0f);
				}
				// Limits and flags are copied on every init, so values set earlier through the
				// public setters of Min, Max, Clamped or Visible are replaced by the data's
				// values.
				_name = Data.Name;
				_uid = Data.Uid;
				DefaultValue = Data.DefaultValue;
				Min = Data.Min;
				Max = Data.Max;
				Clamped = Data.Clamped;
				Visible = Data.Visible;
				IsLite = Data.IsLite;
				Valid = true;
			}
			if (Valid)
			{
				// Only the vertex array that matches IsLite is prepared. The other one keeps
				// whatever it held before.
				if (IsLite)
				{
					if (Data.VertexDeltasLite != null)
					{
						// The managed result array is reused when its length still matches, to
						// avoid allocating again. The indices are copied once here, so the
						// calculate loops only write the deltas.
						if (calculatedVertexDeltasLite == null || calculatedVertexDeltasLite.Length != Data.VertexDeltasLite.Length)
						{
							calculatedVertexDeltasLite = new UltimateBlendShapeVertexDeltasLite[Data.VertexDeltasLite.Length];
						}
						// An array that exists but is empty leaves HasVertexDeltas false, so no
						// native buffer is allocated and the vertex loops are skipped.
						HasVertexDeltas = Data.VertexDeltasLite.Length != 0;
						for (int i = 0; i < Data.VertexDeltasLite.Length; i++)
						{
							calculatedVertexDeltasLite[i].vertexIndex = Data.VertexDeltasLite[i].vertexIndex;
						}
					}
				}
				else if (Data.VertexDeltas != null)
				{
					// Non-lite path. It reuses the managed buffer by the same length rule and
					// copies only the vertex indices; the calculate passes fill the deltas.
					if (calculatedVertexDeltas == null || calculatedVertexDeltas.Length != Data.VertexDeltas.Length)
					{
						calculatedVertexDeltas = new UltimateBlendShapeVertexDeltas[Data.VertexDeltas.Length];
					}
					HasVertexDeltas = Data.VertexDeltas.Length != 0;
					for (int j = 0; j < Data.VertexDeltas.Length; j++)
					{
						calculatedVertexDeltas[j].vertexIndex = Data.VertexDeltas[j].vertexIndex;
					}
				}
				// Unlike the vertex case, the managed bone array is allocated even when the list
				// is empty. Later loops over it then simply do nothing.
				if (Data.BoneDeltas != null)
				{
					if (Data.BoneDeltas.Length != 0)
					{
						HasBoneDeltas = true;
					}
					if (calculatedBoneDeltas == null || calculatedBoneDeltas.Length != Data.BoneDeltas.Length)
					{
						calculatedBoneDeltas = new UltimateBlendShapeBoneDeltas[Data.BoneDeltas.Length];
					}
				}
				// Sets up the bone results after the array exists. An empty bone list leaves
				// HasBoneDeltas false, and no native copy is made for it.
				if (Data.BoneDeltas != null && calculatedBoneDeltas != null)
				{
					for (int k = 0; k < Data.BoneDeltas.Length; k++)
					{
						calculatedBoneDeltas[k].boneIndex = Data.BoneDeltas[k].boneIndex;
					}
				}
				// Bone-pose deltas follow the same pattern as bone deltas: allocate or reuse by
				// length, then copy the indices.
				if (Data.BonePoseDeltas != null)
				{
					if (Data.BonePoseDeltas.Length != 0)
					{
						HasBonePoseDeltas = true;
					}
					if (calculatedBonePoseDeltas == null || calculatedBonePoseDeltas.Length != Data.BonePoseDeltas.Length)
					{
						calculatedBonePoseDeltas = new UltimateBlendShapeBoneDeltas[Data.BonePoseDeltas.Length];
					}
				}
				if (Data.BonePoseDeltas != null && calculatedBonePoseDeltas != null)
				{
					for (int l = 0; l < Data.BonePoseDeltas.Length; l++)
					{
						calculatedBonePoseDeltas[l].boneIndex = Data.BonePoseDeltas[l].boneIndex;
					}
				}
				// Driving needs only a nonempty formula list. The entries themselves are read by
				// the SetValue setter on each change.
				if (Data.ControlOtherBlendShapeFormulas != null && Data.ControlOtherBlendShapeFormulas.Length != 0)
				{
					HasControlOtherBlendShapeFormulas = true;
				}
				// A formula with an empty id counts as absent. A present one starts out needing a
				// link, which the owner resolves by calling LinkControlledBy.
				if (Data.ControlledByBlendShapeFormula != null && !string.IsNullOrEmpty(Data.ControlledByBlendShapeFormula.blendShapeId))
				{
					HasControlledByBlendShapeFormula = true;
					ControlledByNeedsLink = true;
				}
				if (Data.ControlledBySecondaryBlendShapeFormula != null && !string.IsNullOrEmpty(Data.ControlledBySecondaryBlendShapeFormula.blendShapeId))
				{
					HasControlledBySecondaryBlendShapeFormula = true;
					ControlledByNeedsSecondaryLink = true;
				}
				// Zeroes the calculated and applied weights, so the current set value counts as
				// pending for the next calculate and apply passes.
				ResetCalculatedAndAppliedValues();
			}
			else
			{
				// With no valid slot the result arrays are dropped. All the Has flags were cleared
				// above, so no pass tries to read them.
				calculatedVertexDeltas = null;
				calculatedVertexDeltasLite = null;
				calculatedBoneDeltas = null;
			}
		}

		/// <summary>
		/// Each call in play mode allocates fresh persistent arrays into the fields, so Dispose
		/// must run between two calls. In the editor it only rebuilds the managed state.
		/// </summary>
		public void InitRuntime()
		{
			InitTransient();
			// Native buffers exist only in play mode. In the editor only the managed arrays are
			// filled, so the job-based methods need InitRuntime to have run while playing.
			if (Application.isPlaying && Valid)
			{
				// Set before allocating, so Dispose and ResetCalculatedAndAppliedValues know that
				// native memory now exists.
				_runtimeWasInit = true;
				if (HasVertexDeltas)
				{
					if (IsLite)
					{
						// The NativeArray constructor copies the source array. Later edits to Data
						// do not reach the jobs until the shape is disposed and initialised again.
						vertexDeltasLiteNA = new NativeArray<UltimateBlendShapeVertexDeltasLite>(Data.VertexDeltasLite, Allocator.Persistent);
						// The calculated native copy starts with the vertex indices that
						// InitTransient prepared and with zero deltas.
						calculatedVertexDeltasLiteNA = new NativeArray<UltimateBlendShapeVertexDeltasLite>(calculatedVertexDeltasLite, Allocator.Persistent);
					}
					else
					{
						vertexDeltasNA = new NativeArray<UltimateBlendShapeVertexDeltas>(Data.VertexDeltas, Allocator.Persistent);
						calculatedVertexDeltasNA = new NativeArray<UltimateBlendShapeVertexDeltas>(calculatedVertexDeltas, Allocator.Persistent);
					}
				}
				if (HasBoneDeltas)
				{
					// The flag records this allocation separately from HasBoneDeltas, so Dispose
					// frees exactly what was created here.
					_createdBoneDeltaNA = true;
					boneDeltasNA = new NativeArray<UltimateBlendShapeBoneDeltas>(Data.BoneDeltas, Allocator.Persistent);
					calculatedBoneDeltasNA = new NativeArray<UltimateBlendShapeBoneDeltas>(calculatedBoneDeltas, Allocator.Persistent);
				}
				if (HasBonePoseDeltas)
				{
					_createdBonePoseDeltaNA = true;
					bonePoseDeltasNA = new NativeArray<UltimateBlendShapeBoneDeltas>(Data.BonePoseDeltas, Allocator.Persistent);
					calculatedBonePoseDeltasNA = new NativeArray<UltimateBlendShapeBoneDeltas>(calculatedBonePoseDeltas, Allocator.Persistent);
				}
				// Calculated and applied are zero at this point, so assigning the default marks
				// work as pending. Through the setter it also pushes formula values to controlled
				// shapes.
				SetValue = DefaultValue;
			}
		}

		/// <summary>
		/// Does nothing unless native buffers were allocated, so a second call, or a call in the
		/// editor, has no effect. Any jobs still scheduled must be finished with FinishCalculateJob
		/// first, because their buffers are released here.
		/// </summary>
		public void Dispose()
		{
			if (_runtimeWasInit)
			{
				// Vertex buffers are chosen by HasVertexDeltas and IsLite as they stand now. Those
				// flags must still match the ones used at allocation, because InitTransient
				// recomputes them from Data.
				if (HasVertexDeltas)
				{
					if (IsLite)
					{
						vertexDeltasLiteNA.Dispose();
						calculatedVertexDeltasLiteNA.Dispose();
					}
					else
					{
						vertexDeltasNA.Dispose();
						calculatedVertexDeltasNA.Dispose();
					}
				}
				if (_createdBoneDeltaNA)
				{
					boneDeltasNA.Dispose();
					calculatedBoneDeltasNA.Dispose();
					_createdBoneDeltaNA = false;
				}
				if (_createdBonePoseDeltaNA)
				{
					bonePoseDeltasNA.Dispose();
					calculatedBonePoseDeltasNA.Dispose();
					_createdBonePoseDeltaNA = false;
				}
				// Cleared before OnDisposed fires, so a handler that calls Dispose again stops at
				// the first check.
				_runtimeWasInit = false;
				// Raised after the native buffers are released, so controlled shapes can unlink
				// themselves through ControlledByDisposed.
				OnDisposed?.Invoke(this);
			}
		}

		/// <summary>
		/// Clamps, stores and then notifies. Only a changed value reaches the formula push and
		/// SetValueChanged. The calculate and apply passes are what later turn the new weight into
		/// deltas.
		/// </summary>
		public float SetValue
		{
			get
			{
				return _setValue;
			}
			set
			{
				// Clamp example: with Min 0, Max 1 and Clamped set, assigning 1.4 stores 1 and
				// assigning −0.2 stores 0. With Clamped false, the value is stored as given.
				float num = value;
				if (Clamped)
				{
					if (value < Min)
					{
						num = Min;
					}
					else if (value > Max)
					{
						num = Max;
					}
				}
				// The equality check ends chains of shapes that drive one another, because a shape
				// whose clamped value is unchanged fires nothing further. A NaN input fails both
				// clamp comparisons and is stored as is, and it never compares equal, so it
				// notifies on every assignment.
				if (_setValue != num)
				{
					_setValue = num;
					// tempDisableFormulas blocks only this push. SetValueChanged listeners are
					// still notified below.
					if (!tempDisableFormulas && HasControlOtherBlendShapeFormulas && SetOtherBlendShapeValue != null)
					{
						// Each formula entry produces one call, so a shape listed twice receives
						// two pushes, the later one last.
						for (int i = 0; i < Data.ControlOtherBlendShapeFormulas.Length; i++)
						{
							UltimateBlendShapeData.MultiplierBlendShapeFormula multiplierBlendShapeFormula = Data.ControlOtherBlendShapeFormulas[i];
							// Pushes the clamped value times each multiplier. For example, setting
							// 0.8 with multiplier 0.5 sends 0.4. The handler resolves the target
							// from the two ids, and that target applies its own clamp.
							SetOtherBlendShapeValue(multiplierBlendShapeFormula.blendShapeLongId, multiplierBlendShapeFormula.blendShapeId, _setValue * multiplierBlendShapeFormula.multiplier);
						}
					}
					// Linked shapes hear about the change here, because they subscribe
					// ControlledByChanged to this delegate.
					SetValueChanged?.Invoke(this, _setValue);
				}
			}
		}

		/// <summary>
		/// Weight that the calculated buffers currently represent. CalculatedValue and AppliedValue
		/// expose the internal weights for inspection.
		/// </summary>
		public float CalculatedValue => _calculatedValue;

		public float AppliedValue => _appliedValue;

		/// <summary>
		/// True while a primary formula exists but no controller is linked. The owner can poll it
		/// to see that LinkControlledBy is still needed; the secondary flag works the same way.
		/// </summary>
		public bool ControlledByNeedsLink { get; protected set; }

		public bool ControlledByNeedsSecondaryLink { get; protected set; }

		/// <summary>
		/// Recomputes this shape's value from its controllers and writes it through SetValue, so
		/// clamping, the equality check and further notifications all apply to the result.
		/// </summary>
		protected void ControlledByChanged(UltimateBlendShape ultimateBlendShape, float value)
		{
			if (tempDisableFormulas)
			{
				return;
			}
			// The arguments are ignored. Both controllers are re-read on every call, so a change
			// from either one recomputes the full formula.
			UltimateBlendShapeData.MultiplierBlendShapeFormula controlledByBlendShapeFormula = ControlledByBlendShapeFormula;
			// Without a primary link the shape falls back to its default even if a secondary is
			// linked. The secondary only ever modifies the primary term.
			if (controlledBy == null || controlledByBlendShapeFormula == null)
			{
				SetValue = DefaultValue;
				return;
			}
			UltimateBlendShapeData.SecondaryMultiplierBlendShapeFormula controlledBySecondaryBlendShapeFormula = ControlledBySecondaryBlendShapeFormula;
			if (controlledBySecondary == null || controlledBySecondaryBlendShapeFormula == null)
			{
				// Primary only, for example: default 0.1, controller 0.5 and multiplier 2 give 0.1
				// + 1.0 = 1.1.
				SetValue = DefaultValue + controlledBy.SetValue * controlledByBlendShapeFormula.multiplier;
			}
			else if (controlledBySecondaryBlendShapeFormula.formulaType == UltimateBlendShapeData.SecondaryBlendShapeFormulaType.Multiplicative)
			{
				// Multiply mode, example: default 0.1, primary 0.5 with multiplier 2, secondary
				// 0.4 with multiplier 0.5 gives 0.1 + 0.5·2·0.4·0.5 = 0.3.
				SetValue = DefaultValue + controlledBy.SetValue * controlledByBlendShapeFormula.multiplier * controlledBySecondary.SetValue * controlledBySecondaryBlendShapeFormula.multiplier;
			}
			else
			{
				// Additive mode, same example: 0.1 + 0.5·2 + 0.4·0.5 = 1.3, which SetValue then
				// clamps if Clamped is set.
				SetValue = DefaultValue + controlledBy.SetValue * controlledByBlendShapeFormula.multiplier + controlledBySecondary.SetValue * controlledBySecondaryBlendShapeFormula.multiplier;
			}
		}

		/// <summary>
		/// Runs when the primary controller is disposed. Unlinking drops both subscriptions and
		/// resets this shape to its default.
		/// </summary>
		protected void ControlledByDisposed(UltimateBlendShape ultimateBlendShape)
		{
			UnlinkControlledBy();
		}

		public void LinkControlledBy(UltimateBlendShape ultimateBlendShape)
		{
			// Only the first link takes effect. Linking a different shape first requires
			// UnlinkControlledBy.
			if (controlledBy == null)
			{
				controlledBy = ultimateBlendShape;
				// Subscribes before the initial sync, so every later change of the controller
				// keeps flowing in.
				controlledBy.SetValueChanged += ControlledByChanged;
				controlledBy.OnDisposed += ControlledByDisposed;
				// Syncs the value right away instead of waiting for the controller's next change.
				ControlledByChanged(null, 0f);
				ControlledByNeedsLink = false;
			}
		}

		/// <summary>
		/// Removes both subscriptions, so the former controller no longer calls into this shape.
		/// </summary>
		public void UnlinkControlledBy()
		{
			if (controlledBy != null)
			{
				controlledBy.SetValueChanged -= ControlledByChanged;
				controlledBy.OnDisposed -= ControlledByDisposed;
				controlledBy = null;
				// controlledBy is now null, so this resets the shape to its default value.
				ControlledByChanged(null, 0f);
				ControlledByNeedsLink = true;
			}
		}

		/// <summary>
		/// Runs when the secondary controller is disposed, leaving the primary term in effect.
		/// </summary>
		protected void ControlledBySecondaryDisposed(UltimateBlendShape ultimateBlendShape)
		{
			UnlinkControlledBySecondary();
		}

		/// <summary>
		/// Only the first secondary link takes effect. Linking another shape first requires
		/// UnlinkControlledBySecondary.
		/// </summary>
		public void LinkControlledBySecondary(UltimateBlendShape ultimateBlendShape)
		{
			if (controlledBySecondary == null)
			{
				controlledBySecondary = ultimateBlendShape;
				// Uses the same handler as the primary, so a change from either controller
				// re-evaluates the combined formula.
				controlledBySecondary.SetValueChanged += ControlledByChanged;
				controlledBySecondary.OnDisposed += ControlledBySecondaryDisposed;
				ControlledByChanged(null, 0f);
				ControlledByNeedsSecondaryLink = false;
			}
		}

		/// <summary>
		/// Removes the secondary subscriptions and sets the link-needed flag again for the owner to
		/// see.
		/// </summary>
		public void UnlinkControlledBySecondary()
		{
			if (controlledBySecondary != null)
			{
				controlledBySecondary.SetValueChanged -= ControlledByChanged;
				controlledBySecondary.OnDisposed -= ControlledBySecondaryDisposed;
				controlledBySecondary = null;
				// Recomputes using the primary term alone, or the default if no primary is linked.
				ControlledByChanged(null, 0f);
				ControlledByNeedsSecondaryLink = true;
			}
		}

		/// <summary>
		/// Forgets what was calculated and applied, so the next calculate rebuilds the buffers from
		/// zero up to the full set value. For example, with a set value of 0.6, the next
		/// incremental pass scales by 0.6 − 0 = 0.6. The output arrays belong to the caller and are
		/// not touched here.
		/// </summary>
		public void ResetCalculatedAndAppliedValues()
		{
			_calculatedValue = 0f;
			_appliedValue = 0f;
			// Calculated and applied were just zeroed, so any nonzero set value is now pending
			// again. Listeners are notified with it.
			if (_setValue != _calculatedValue)
			{
				SetValueChanged?.Invoke(this, _setValue);
			}
			// The notification above also runs for an invalid shape. Only the buffer clearing
			// below needs valid data.
			if (!Valid)
			{
				return;
			}
			// With runtime buffers allocated, the native copies are zeroed too. Each entry keeps
			// only its index, so a later incremental pass starts from zero on both sides.
			if (_runtimeWasInit)
			{
				if (HasVertexDeltas)
				{
					if (IsLite)
					{
						// A default struct with only the index copied writes zero deltas into each
						// native entry in one assignment. The NativeArray indexer returns a copy,
						// so single fields cannot be changed in place.
						UltimateBlendShapeVertexDeltasLite valueToWrite = default(UltimateBlendShapeVertexDeltasLite);
						for (int i = 0; i < calculatedVertexDeltasLite.Length; i++)
						{
							calculatedVertexDeltasLite[i].positionDelta = Vector3.zero;
							valueToWrite.vertexIndex = calculatedVertexDeltasLite[i].vertexIndex;
							calculatedVertexDeltasLiteNA[i] = valueToWrite;
						}
					}
					else
					{
						UltimateBlendShapeVertexDeltas valueToWrite2 = default(UltimateBlendShapeVertexDeltas);
						for (int j = 0; j < calculatedVertexDeltas.Length; j++)
						{
							calculatedVertexDeltas[j].positionDelta = Vector3.zero;
							calculatedVertexDeltas[j].normalDelta = Vector3.zero;
							calculatedVertexDeltas[j].tangentDelta = Vector3.zero;
							valueToWrite2.vertexIndex = calculatedVertexDeltas[j].vertexIndex;
							calculatedVertexDeltasNA[j] = valueToWrite2;
						}
					}
				}
				if (HasBoneDeltas)
				{
					UltimateBlendShapeBoneDeltas valueToWrite3 = default(UltimateBlendShapeBoneDeltas);
					for (int k = 0; k < calculatedBoneDeltas.Length; k++)
					{
						calculatedBoneDeltas[k].positionDelta = Vector3.zero;
						calculatedBoneDeltas[k].rotationDelta = Vector3.zero;
						valueToWrite3.boneIndex = calculatedBoneDeltas[k].boneIndex;
						calculatedBoneDeltasNA[k] = valueToWrite3;
					}
				}
				// Returning here from the play-mode branch means the managed-only branch below
				// runs only when no native buffers exist.
				if (!HasBonePoseDeltas)
				{
					return;
				}
				UltimateBlendShapeBoneDeltas valueToWrite4 = default(UltimateBlendShapeBoneDeltas);
				for (int l = 0; l < calculatedBonePoseDeltas.Length; l++)
				{
					calculatedBonePoseDeltas[l].positionDelta = Vector3.zero;
					calculatedBonePoseDeltas[l].rotationDelta = Vector3.zero;
					valueToWrite4.boneIndex = calculatedBonePoseDeltas[l].boneIndex;
					calculatedBonePoseDeltasNA[l] = valueToWrite4;
				}
				return;
			}
			// Managed-only path, used before InitRuntime or outside play mode. It clears the same
			// delta fields without any native copies.
			if (HasVertexDeltas)
			{
				if (IsLite)
				{
					for (int m = 0; m < calculatedVertexDeltasLite.Length; m++)
					{
						calculatedVertexDeltasLite[m].positionDelta = Vector3.zero;
					}
				}
				else
				{
					for (int n = 0; n < calculatedVertexDeltas.Length; n++)
					{
						calculatedVertexDeltas[n].positionDelta = Vector3.zero;
						calculatedVertexDeltas[n].normalDelta = Vector3.zero;
						calculatedVertexDeltas[n].tangentDelta = Vector3.zero;
					}
				}
			}
			if (HasBoneDeltas)
			{
				for (int num = 0; num < calculatedBoneDeltas.Length; num++)
				{
					calculatedBoneDeltas[num].positionDelta = Vector3.zero;
					calculatedBoneDeltas[num].rotationDelta = Vector3.zero;
				}
			}
			if (!HasBonePoseDeltas)
			{
				return;
			}
			for (int num2 = 0; num2 < calculatedBonePoseDeltas.Length; num2++)
			{
				calculatedBonePoseDeltas[num2].positionDelta = Vector3.zero;
				calculatedBonePoseDeltas[num2].rotationDelta = Vector3.zero;
			}
		}

		public bool RunIncrementalValuePositionCalculate(bool enableBoneDeltas = true, bool enableBonePoseDeltas = true)
		{
			// Returns false when the weight is unchanged, so callers can call this every frame and
			// do work only on a change.
			if (!Valid || _calculatedValue == _setValue)
			{
				return false;
			}
			// The buffers hold only the change since the last calculate, not the full weight. For
			// example, going from 0.25 to 0.75 scales every source delta by 0.5. Adding that onto
			// outputs that already carry the 0.25 share gives the 0.75 result.
			float num = _setValue - _calculatedValue;
			// Only position deltas are written here. Normal and tangent fields keep their earlier
			// contents, so pair this pass with the positions-only RunApply overload.
			if (HasVertexDeltas)
			{
				if (IsLite)
				{
					for (int i = 0; i < Data.VertexDeltasLite.Length; i++)
					{
						calculatedVertexDeltasLite[i].positionDelta = Data.VertexDeltasLite[i].positionDelta * num;
					}
				}
				else
				{
					for (int j = 0; j < Data.VertexDeltas.Length; j++)
					{
						calculatedVertexDeltas[j].positionDelta = Data.VertexDeltas[j].positionDelta * num;
					}
				}
			}
			if (HasBoneDeltas && enableBoneDeltas)
			{
				for (int k = 0; k < Data.BoneDeltas.Length; k++)
				{
					calculatedBoneDeltas[k].positionDelta = Data.BoneDeltas[k].positionDelta * num;
					calculatedBoneDeltas[k].rotationDelta = Data.BoneDeltas[k].rotationDelta * num;
				}
			}
			if (HasBonePoseDeltas && enableBonePoseDeltas)
			{
				for (int l = 0; l < Data.BonePoseDeltas.Length; l++)
				{
					calculatedBonePoseDeltas[l].positionDelta = Data.BonePoseDeltas[l].positionDelta * num;
					calculatedBonePoseDeltas[l].rotationDelta = Data.BonePoseDeltas[l].rotationDelta * num;
				}
			}
			// The buffers now hold the step from the old calculated weight to the set value, and
			// the next apply adds that step onto the outputs.
			_calculatedValue = _setValue;
			return true;
		}

		/// <summary>
		/// Like the positions-only pass, but it also scales normal deltas for non-lite shapes. Lite
		/// shapes get positions only.
		/// </summary>
		public bool RunIncrementalValuePositionNormalCalculate(bool enableBoneDeltas = true, bool enableBonePoseDeltas = true)
		{
			if (!Valid || _calculatedValue == _setValue)
			{
				return false;
			}
			float num = _setValue - _calculatedValue;
			// Both vertex delta fields use the same difference factor, so positions and normals
			// stay at the same weight.
			if (HasVertexDeltas)
			{
				if (IsLite)
				{
					for (int i = 0; i < Data.VertexDeltasLite.Length; i++)
					{
						calculatedVertexDeltasLite[i].positionDelta = Data.VertexDeltasLite[i].positionDelta * num;
					}
				}
				else
				{
					for (int j = 0; j < Data.VertexDeltas.Length; j++)
					{
						calculatedVertexDeltas[j].positionDelta = Data.VertexDeltas[j].positionDelta * num;
						calculatedVertexDeltas[j].normalDelta = Data.VertexDeltas[j].normalDelta * num;
					}
				}
			}
			if (HasBoneDeltas && enableBoneDeltas)
			{
				for (int k = 0; k < Data.BoneDeltas.Length; k++)
				{
					calculatedBoneDeltas[k].positionDelta = Data.BoneDeltas[k].positionDelta * num;
					calculatedBoneDeltas[k].rotationDelta = Data.BoneDeltas[k].rotationDelta * num;
				}
			}
			if (HasBonePoseDeltas && enableBonePoseDeltas)
			{
				for (int l = 0; l < Data.BonePoseDeltas.Length; l++)
				{
					calculatedBonePoseDeltas[l].positionDelta = Data.BonePoseDeltas[l].positionDelta * num;
					calculatedBonePoseDeltas[l].rotationDelta = Data.BonePoseDeltas[l].rotationDelta * num;
				}
			}
			_calculatedValue = _setValue;
			return true;
		}

		/// <summary>
		/// Scales positions, normals and tangents for non-lite shapes by the difference factor.
		/// Pair it with the RunApply overload that takes outTangents.
		/// </summary>
		public bool RunIncrementalValuePositionNormalTangentCalculate(bool enableBoneDeltas = true, bool enableBonePoseDeltas = true)
		{
			if (!Valid || _calculatedValue == _setValue)
			{
				return false;
			}
			float num = _setValue - _calculatedValue;
			if (HasVertexDeltas)
			{
				if (IsLite)
				{
					for (int i = 0; i < Data.VertexDeltasLite.Length; i++)
					{
						calculatedVertexDeltasLite[i].positionDelta = Data.VertexDeltasLite[i].positionDelta * num;
					}
				}
				else
				{
					for (int j = 0; j < Data.VertexDeltas.Length; j++)
					{
						calculatedVertexDeltas[j].positionDelta = Data.VertexDeltas[j].positionDelta * num;
						calculatedVertexDeltas[j].normalDelta = Data.VertexDeltas[j].normalDelta * num;
						calculatedVertexDeltas[j].tangentDelta = Data.VertexDeltas[j].tangentDelta * num;
					}
				}
			}
			if (HasBoneDeltas && enableBoneDeltas)
			{
				for (int k = 0; k < Data.BoneDeltas.Length; k++)
				{
					calculatedBoneDeltas[k].positionDelta = Data.BoneDeltas[k].positionDelta * num;
					calculatedBoneDeltas[k].rotationDelta = Data.BoneDeltas[k].rotationDelta * num;
				}
			}
			if (HasBonePoseDeltas && enableBonePoseDeltas)
			{
				for (int l = 0; l < Data.BonePoseDeltas.Length; l++)
				{
					calculatedBonePoseDeltas[l].positionDelta = Data.BonePoseDeltas[l].positionDelta * num;
					calculatedBonePoseDeltas[l].rotationDelta = Data.BonePoseDeltas[l].rotationDelta * num;
				}
			}
			_calculatedValue = _setValue;
			return true;
		}

		public bool RunIncrementalValuePositionCalculateJob(bool enableBoneDeltas = true, bool enableBonePoseDeltas = true)
		{
			// This and the other job-based passes write only the native calculated buffers, while
			// the managed RunApply overloads read the managed arrays. Pair job calculates with the
			// job applies, and managed calculates with managed applies.
			if (!Valid || _calculatedValue == _setValue)
			{
				return false;
			}
			// Uses the same difference factor as the managed pass. For example, a set value of 0.9
			// after a calculated weight of 0.4 gives 0.5.
			float valueToApply = _setValue - _calculatedValue;
			if (HasVertexDeltas)
			{
				if (IsLite)
				{
					// Schedule().Complete() blocks until the job finishes, so the result is ready
					// when this method returns.
					new CalculateBlendShapeDeltasLitePositionsJob
					{
						valueToApply = valueToApply,
						vertexDeltas = vertexDeltasLiteNA,
						calculatedVertexDeltas = calculatedVertexDeltasLiteNA
					}.Schedule().Complete();
				}
				else
				{
					new CalculateBlendShapeDeltasPositionsJob
					{
						valueToApply = valueToApply,
						vertexDeltas = vertexDeltasNA,
						calculatedVertexDeltas = calculatedVertexDeltasNA
					}.Schedule().Complete();
				}
			}
			// Bone deltas and bone-pose deltas run through the same job type, each with its own
			// source and result pair.
			if (HasBoneDeltas && enableBoneDeltas)
			{
				new CalculateBlendShapeDeltasBoneJob
				{
					valueToApply = valueToApply,
					boneDeltas = boneDeltasNA,
					calculatedBoneDeltas = calculatedBoneDeltasNA
				}.Schedule().Complete();
			}
			if (HasBonePoseDeltas && enableBonePoseDeltas)
			{
				new CalculateBlendShapeDeltasBoneJob
				{
					valueToApply = valueToApply,
					boneDeltas = bonePoseDeltasNA,
					calculatedBoneDeltas = calculatedBonePoseDeltasNA
				}.Schedule().Complete();
			}
			_calculatedValue = _setValue;
			return true;
		}

		public bool RunIncrementalValuePositionNormalCalculateJob(bool enableBoneDeltas = true, bool enableBonePoseDeltas = true)
		{
			if (!Valid || _calculatedValue == _setValue)
			{
				return false;
			}
			// Each job here is completed before the next one starts, so the native results are
			// ready when this returns.
			float valueToApply = _setValue - _calculatedValue;
			if (HasVertexDeltas)
			{
				// Lite data carries positions only, so the normal and tangent variants fall back
				// to the positions job for lite shapes.
				if (IsLite)
				{
					new CalculateBlendShapeDeltasLitePositionsJob
					{
						valueToApply = valueToApply,
						vertexDeltas = vertexDeltasLiteNA,
						calculatedVertexDeltas = calculatedVertexDeltasLiteNA
					}.Schedule().Complete();
				}
				else
				{
					new CalculateBlendShapeDeltasPositionsNormalsJob
					{
						valueToApply = valueToApply,
						vertexDeltas = vertexDeltasNA,
						calculatedVertexDeltas = calculatedVertexDeltasNA
					}.Schedule().Complete();
				}
			}
			if (HasBoneDeltas && enableBoneDeltas)
			{
				new CalculateBlendShapeDeltasBoneJob
				{
					valueToApply = valueToApply,
					boneDeltas = boneDeltasNA,
					calculatedBoneDeltas = calculatedBoneDeltasNA
				}.Schedule().Complete();
			}
			if (HasBonePoseDeltas && enableBonePoseDeltas)
			{
				new CalculateBlendShapeDeltasBoneJob
				{
					valueToApply = valueToApply,
					boneDeltas = bonePoseDeltasNA,
					calculatedBoneDeltas = calculatedBonePoseDeltasNA
				}.Schedule().Complete();
			}
			_calculatedValue = _setValue;
			return true;
		}

		/// <summary>
		/// Non-lite shapes run the positions, normals and tangents job, while lite shapes fall back
		/// to positions as in the other variants.
		/// </summary>
		public bool RunIncrementalValuePositionNormalTangentCalculateJob(bool enableBoneDeltas = true, bool enableBonePoseDeltas = true)
		{
			if (!Valid || _calculatedValue == _setValue)
			{
				return false;
			}
			float valueToApply = _setValue - _calculatedValue;
			if (HasVertexDeltas)
			{
				if (IsLite)
				{
					new CalculateBlendShapeDeltasLitePositionsJob
					{
						valueToApply = valueToApply,
						vertexDeltas = vertexDeltasLiteNA,
						calculatedVertexDeltas = calculatedVertexDeltasLiteNA
					}.Schedule().Complete();
				}
				else
				{
					new CalculateBlendShapeDeltasPositionsNormalsTangentsJob
					{
						valueToApply = valueToApply,
						vertexDeltas = vertexDeltasNA,
						calculatedVertexDeltas = calculatedVertexDeltasNA
					}.Schedule().Complete();
				}
			}
			if (HasBoneDeltas && enableBoneDeltas)
			{
				new CalculateBlendShapeDeltasBoneJob
				{
					valueToApply = valueToApply,
					boneDeltas = boneDeltasNA,
					calculatedBoneDeltas = calculatedBoneDeltasNA
				}.Schedule().Complete();
			}
			if (HasBonePoseDeltas && enableBonePoseDeltas)
			{
				new CalculateBlendShapeDeltasBoneJob
				{
					valueToApply = valueToApply,
					boneDeltas = bonePoseDeltasNA,
					calculatedBoneDeltas = calculatedBonePoseDeltasNA
				}.Schedule().Complete();
			}
			_calculatedValue = _setValue;
			return true;
		}

		public bool ScheduleFullValuePositionCalculateJob(bool enableBoneDeltas = true, bool enableBonePoseDeltas = true)
		{
			// Refuses while a vertex job is pending, so its handle is not overwritten before
			// FinishCalculateJob completes it.
			if (!Valid || _calculatedValue == _setValue || calculateJobScheduled)
			{
				return false;
			}
			// Full-value jobs scale by the whole set value rather than the difference. For
			// example, at 0.75 the buffers hold 0.75 times each source delta, so the output arrays
			// must start from the unmorphed base before applying.
			setValueAtCalculateJobStart = _setValue;
			// Whichever vertex job matches IsLite is scheduled without waiting. Its handle is kept
			// for FinishCalculateJob.
			if (HasVertexDeltas)
			{
				if (IsLite)
				{
					calculateJobHandle = new CalculateBlendShapeDeltasLitePositionsJob
					{
						valueToApply = _setValue,
						vertexDeltas = vertexDeltasLiteNA,
						calculatedVertexDeltas = calculatedVertexDeltasLiteNA
					}.Schedule();
				}
				else
				{
					calculateJobHandle = new CalculateBlendShapeDeltasPositionsJob
					{
						valueToApply = _setValue,
						vertexDeltas = vertexDeltasNA,
						calculatedVertexDeltas = calculatedVertexDeltasNA
					}.Schedule();
				}
				// Set only when a vertex job was scheduled. Bone and pose jobs track their own
				// flags.
				calculateJobScheduled = true;
			}
			// The bone and pose jobs write native buffers separate from the vertex job, so all
			// three are scheduled without dependencies on each other.
			if (HasBoneDeltas && enableBoneDeltas)
			{
				calculateJob2Handle = new CalculateBlendShapeDeltasBoneJob
				{
					valueToApply = _setValue,
					boneDeltas = boneDeltasNA,
					calculatedBoneDeltas = calculatedBoneDeltasNA
				}.Schedule();
				calculateJob2Scheduled = true;
			}
			if (HasBonePoseDeltas && enableBonePoseDeltas)
			{
				calculateJob3Handle = new CalculateBlendShapeDeltasBoneJob
				{
					valueToApply = _setValue,
					boneDeltas = bonePoseDeltasNA,
					calculatedBoneDeltas = calculatedBonePoseDeltasNA
				}.Schedule();
				calculateJob3Scheduled = true;
			}
			// Returns with _calculatedValue unchanged. FinishCalculateJob completes the handles
			// and records the weight captured above.
			return true;
		}

		/// <summary>
		/// Full-value scheduling with normals for non-lite shapes. It has the same refusal rules
		/// and the same need for FinishCalculateJob as the positions variant.
		/// </summary>
		public bool ScheduleFullValuePositionNormalCalculateJob(bool enableBoneDeltas = true, bool enableBonePoseDeltas = true)
		{
			if (!Valid || _calculatedValue == _setValue || calculateJobScheduled)
			{
				return false;
			}
			setValueAtCalculateJobStart = _setValue;
			if (HasVertexDeltas)
			{
				if (IsLite)
				{
					calculateJobHandle = new CalculateBlendShapeDeltasLitePositionsJob
					{
						valueToApply = _setValue,
						vertexDeltas = vertexDeltasLiteNA,
						calculatedVertexDeltas = calculatedVertexDeltasLiteNA
					}.Schedule();
				}
				else
				{
					calculateJobHandle = new CalculateBlendShapeDeltasPositionsNormalsJob
					{
						valueToApply = _setValue,
						vertexDeltas = vertexDeltasNA,
						calculatedVertexDeltas = calculatedVertexDeltasNA
					}.Schedule();
				}
				calculateJobScheduled = true;
			}
			if (HasBoneDeltas && enableBoneDeltas)
			{
				calculateJob2Handle = new CalculateBlendShapeDeltasBoneJob
				{
					valueToApply = _setValue,
					boneDeltas = boneDeltasNA,
					calculatedBoneDeltas = calculatedBoneDeltasNA
				}.Schedule();
				calculateJob2Scheduled = true;
			}
			if (HasBonePoseDeltas && enableBonePoseDeltas)
			{
				calculateJob3Handle = new CalculateBlendShapeDeltasBoneJob
				{
					valueToApply = _setValue,
					boneDeltas = bonePoseDeltasNA,
					calculatedBoneDeltas = calculatedBonePoseDeltasNA
				}.Schedule();
				calculateJob3Scheduled = true;
			}
			return true;
		}

		/// <summary>
		/// Full-value scheduling with normals and tangents for non-lite shapes. Lite shapes still
		/// schedule the positions job.
		/// </summary>
		public bool ScheduleFullValuePositionNormalTangentCalculateJob(bool enableBoneDeltas = true, bool enableBonePoseDeltas = true)
		{
			if (!Valid || _calculatedValue == _setValue || calculateJobScheduled)
			{
				return false;
			}
			setValueAtCalculateJobStart = _setValue;
			if (HasVertexDeltas)
			{
				if (IsLite)
				{
					calculateJobHandle = new CalculateBlendShapeDeltasLitePositionsJob
					{
						valueToApply = _setValue,
						vertexDeltas = vertexDeltasLiteNA,
						calculatedVertexDeltas = calculatedVertexDeltasLiteNA
					}.Schedule();
				}
				else
				{
					calculateJobHandle = new CalculateBlendShapeDeltasPositionsNormalsTangentsJob
					{
						valueToApply = _setValue,
						vertexDeltas = vertexDeltasNA,
						calculatedVertexDeltas = calculatedVertexDeltasNA
					}.Schedule();
				}
				calculateJobScheduled = true;
			}
			if (HasBoneDeltas && enableBoneDeltas)
			{
				calculateJob2Handle = new CalculateBlendShapeDeltasBoneJob
				{
					valueToApply = _setValue,
					boneDeltas = boneDeltasNA,
					calculatedBoneDeltas = calculatedBoneDeltasNA
				}.Schedule();
				calculateJob2Scheduled = true;
			}
			if (HasBonePoseDeltas && enableBonePoseDeltas)
			{
				calculateJob3Handle = new CalculateBlendShapeDeltasBoneJob
				{
					valueToApply = _setValue,
					boneDeltas = bonePoseDeltasNA,
					calculatedBoneDeltas = calculatedBonePoseDeltasNA
				}.Schedule();
				calculateJob3Scheduled = true;
			}
			return true;
		}

		/// <summary>
		/// Schedules the same difference-based work as RunIncrementalValuePositionCalculateJob but
		/// returns without waiting.
		/// </summary>
		public bool ScheduleIncrementalValuePositionCalculateJob(bool enableBoneDeltas = true, bool enableBonePoseDeltas = true)
		{
			if (!Valid || _calculatedValue == _setValue || calculateJobScheduled)
			{
				return false;
			}
			setValueAtCalculateJobStart = _setValue;
			// The factor is fixed at scheduling. For example, a set value of 0.7 after a
			// calculated weight of 0.2 gives 0.5, even if SetValue changes before the job runs.
			float valueToApply = _setValue - _calculatedValue;
			if (HasVertexDeltas)
			{
				if (IsLite)
				{
					calculateJobHandle = new CalculateBlendShapeDeltasLitePositionsJob
					{
						valueToApply = valueToApply,
						vertexDeltas = vertexDeltasLiteNA,
						calculatedVertexDeltas = calculatedVertexDeltasLiteNA
					}.Schedule();
				}
				else
				{
					calculateJobHandle = new CalculateBlendShapeDeltasPositionsJob
					{
						valueToApply = valueToApply,
						vertexDeltas = vertexDeltasNA,
						calculatedVertexDeltas = calculatedVertexDeltasNA
					}.Schedule();
				}
				calculateJobScheduled = true;
			}
			if (HasBoneDeltas && enableBoneDeltas)
			{
				calculateJob2Handle = new CalculateBlendShapeDeltasBoneJob
				{
					valueToApply = valueToApply,
					boneDeltas = boneDeltasNA,
					calculatedBoneDeltas = calculatedBoneDeltasNA
				}.Schedule();
				calculateJob2Scheduled = true;
			}
			if (HasBonePoseDeltas && enableBonePoseDeltas)
			{
				calculateJob3Handle = new CalculateBlendShapeDeltasBoneJob
				{
					valueToApply = valueToApply,
					boneDeltas = bonePoseDeltasNA,
					calculatedBoneDeltas = calculatedBonePoseDeltasNA
				}.Schedule();
				calculateJob3Scheduled = true;
			}
			return true;
		}

		/// <summary>
		/// Parallel form of the incremental positions schedule. The iteration count passed is the
		/// source array's length, so every delta entry gets one iteration.
		/// </summary>
		public bool ScheduleIncrementalValuePositionCalculateJobs(int innerloopBatchCount, bool enableBoneDeltas = true, bool enableBonePoseDeltas = true)
		{
			if (!Valid || _calculatedValue == _setValue || calculateJobScheduled)
			{
				return false;
			}
			setValueAtCalculateJobStart = _setValue;
			float valueToApply = _setValue - _calculatedValue;
			if (HasVertexDeltas)
			{
				if (IsLite)
				{
					// Parallel variants split the vertex loop into batches of innerloopBatchCount
					// entries. Bone and pose jobs stay single-threaded.
					calculateJobHandle = new CalculateBlendShapeDeltasLitePositionsParallelJob
					{
						valueToApply = valueToApply,
						vertexDeltas = vertexDeltasLiteNA,
						calculatedVertexDeltas = calculatedVertexDeltasLiteNA
					}.Schedule(vertexDeltasLiteNA.Length, innerloopBatchCount);
				}
				else
				{
					calculateJobHandle = new CalculateBlendShapeDeltasPositionsParallelJob
					{
						valueToApply = valueToApply,
						vertexDeltas = vertexDeltasNA,
						calculatedVertexDeltas = calculatedVertexDeltasNA
					}.Schedule(vertexDeltasNA.Length, innerloopBatchCount);
				}
				calculateJobScheduled = true;
			}
			if (HasBoneDeltas && enableBoneDeltas)
			{
				calculateJob2Handle = new CalculateBlendShapeDeltasBoneJob
				{
					valueToApply = valueToApply,
					boneDeltas = boneDeltasNA,
					calculatedBoneDeltas = calculatedBoneDeltasNA
				}.Schedule();
				calculateJob2Scheduled = true;
			}
			if (HasBonePoseDeltas && enableBonePoseDeltas)
			{
				calculateJob3Handle = new CalculateBlendShapeDeltasBoneJob
				{
					valueToApply = valueToApply,
					boneDeltas = bonePoseDeltasNA,
					calculatedBoneDeltas = calculatedBonePoseDeltasNA
				}.Schedule();
				calculateJob3Scheduled = true;
			}
			return true;
		}

		/// <summary>
		/// Incremental schedule with normals for non-lite shapes, run as single jobs. The method
		/// ending in Jobs is the parallel form.
		/// </summary>
		public bool ScheduleIncrementalValuePositionNormalCalculateJob(bool enableBoneDeltas = true, bool enableBonePoseDeltas = true)
		{
			if (!Valid || _calculatedValue == _setValue || calculateJobScheduled)
			{
				return false;
			}
			setValueAtCalculateJobStart = _setValue;
			float valueToApply = _setValue - _calculatedValue;
			if (HasVertexDeltas)
			{
				if (IsLite)
				{
					calculateJobHandle = new CalculateBlendShapeDeltasLitePositionsJob
					{
						valueToApply = valueToApply,
						vertexDeltas = vertexDeltasLiteNA,
						calculatedVertexDeltas = calculatedVertexDeltasLiteNA
					}.Schedule();
				}
				else
				{
					calculateJobHandle = new CalculateBlendShapeDeltasPositionsNormalsJob
					{
						valueToApply = valueToApply,
						vertexDeltas = vertexDeltasNA,
						calculatedVertexDeltas = calculatedVertexDeltasNA
					}.Schedule();
				}
				calculateJobScheduled = true;
			}
			if (HasBoneDeltas && enableBoneDeltas)
			{
				calculateJob2Handle = new CalculateBlendShapeDeltasBoneJob
				{
					valueToApply = valueToApply,
					boneDeltas = boneDeltasNA,
					calculatedBoneDeltas = calculatedBoneDeltasNA
				}.Schedule();
				calculateJob2Scheduled = true;
			}
			if (HasBonePoseDeltas && enableBonePoseDeltas)
			{
				calculateJob3Handle = new CalculateBlendShapeDeltasBoneJob
				{
					valueToApply = valueToApply,
					boneDeltas = bonePoseDeltasNA,
					calculatedBoneDeltas = calculatedBonePoseDeltasNA
				}.Schedule();
				calculateJob3Scheduled = true;
			}
			return true;
		}

		/// <summary>
		/// Parallel incremental schedule with normals. Bone and pose jobs stay single jobs, and
		/// every vertex entry is one parallel iteration.
		/// </summary>
		public bool ScheduleIncrementalValuePositionNormalCalculateJobs(int innerloopBatchCount, bool enableBoneDeltas = true, bool enableBonePoseDeltas = true)
		{
			if (!Valid || _calculatedValue == _setValue || calculateJobScheduled)
			{
				return false;
			}
			setValueAtCalculateJobStart = _setValue;
			float valueToApply = _setValue - _calculatedValue;
			if (HasVertexDeltas)
			{
				if (IsLite)
				{
					calculateJobHandle = new CalculateBlendShapeDeltasLitePositionsParallelJob
					{
						valueToApply = valueToApply,
						vertexDeltas = vertexDeltasLiteNA,
						calculatedVertexDeltas = calculatedVertexDeltasLiteNA
					}.Schedule(vertexDeltasLiteNA.Length, innerloopBatchCount);
				}
				else
				{
					calculateJobHandle = new CalculateBlendShapeDeltasPositionsNormalsParallelJob
					{
						valueToApply = valueToApply,
						vertexDeltas = vertexDeltasNA,
						calculatedVertexDeltas = calculatedVertexDeltasNA
					}.Schedule(vertexDeltasNA.Length, innerloopBatchCount);
				}
				calculateJobScheduled = true;
			}
			if (HasBoneDeltas && enableBoneDeltas)
			{
				calculateJob2Handle = new CalculateBlendShapeDeltasBoneJob
				{
					valueToApply = valueToApply,
					boneDeltas = boneDeltasNA,
					calculatedBoneDeltas = calculatedBoneDeltasNA
				}.Schedule();
				calculateJob2Scheduled = true;
			}
			if (HasBonePoseDeltas && enableBonePoseDeltas)
			{
				calculateJob3Handle = new CalculateBlendShapeDeltasBoneJob
				{
					valueToApply = valueToApply,
					boneDeltas = bonePoseDeltasNA,
					calculatedBoneDeltas = calculatedBonePoseDeltasNA
				}.Schedule();
				calculateJob3Scheduled = true;
			}
			return true;
		}

		/// <summary>
		/// Incremental schedule with normals and tangents for non-lite shapes. Lite shapes again
		/// use the positions job.
		/// </summary>
		public bool ScheduleIncrementalValuePositionNormalTangentCalculateJob(bool enableBoneDeltas = true, bool enableBonePoseDeltas = true)
		{
			if (!Valid || _calculatedValue == _setValue || calculateJobScheduled)
			{
				return false;
			}
			setValueAtCalculateJobStart = _setValue;
			float valueToApply = _setValue - _calculatedValue;
			if (HasVertexDeltas)
			{
				if (IsLite)
				{
					calculateJobHandle = new CalculateBlendShapeDeltasLitePositionsJob
					{
						valueToApply = valueToApply,
						vertexDeltas = vertexDeltasLiteNA,
						calculatedVertexDeltas = calculatedVertexDeltasLiteNA
					}.Schedule();
				}
				else
				{
					calculateJobHandle = new CalculateBlendShapeDeltasPositionsNormalsTangentsJob
					{
						valueToApply = valueToApply,
						vertexDeltas = vertexDeltasNA,
						calculatedVertexDeltas = calculatedVertexDeltasNA
					}.Schedule();
				}
				calculateJobScheduled = true;
			}
			if (HasBoneDeltas && enableBoneDeltas)
			{
				calculateJob2Handle = new CalculateBlendShapeDeltasBoneJob
				{
					valueToApply = valueToApply,
					boneDeltas = boneDeltasNA,
					calculatedBoneDeltas = calculatedBoneDeltasNA
				}.Schedule();
				calculateJob2Scheduled = true;
			}
			if (HasBonePoseDeltas && enableBonePoseDeltas)
			{
				calculateJob3Handle = new CalculateBlendShapeDeltasBoneJob
				{
					valueToApply = valueToApply,
					boneDeltas = bonePoseDeltasNA,
					calculatedBoneDeltas = calculatedBonePoseDeltasNA
				}.Schedule();
				calculateJob3Scheduled = true;
			}
			return true;
		}

		/// <summary>
		/// Parallel incremental schedule with normals and tangents. innerloopBatchCount is passed
		/// straight to the parallel Schedule call.
		/// </summary>
		public bool ScheduleIncrementalValuePositionNormalTangentCalculateJobs(int innerloopBatchCount, bool enableBoneDeltas = true, bool enableBonePoseDeltas = true)
		{
			if (!Valid || _calculatedValue == _setValue || calculateJobScheduled)
			{
				return false;
			}
			setValueAtCalculateJobStart = _setValue;
			float valueToApply = _setValue - _calculatedValue;
			if (HasVertexDeltas)
			{
				if (IsLite)
				{
					calculateJobHandle = new CalculateBlendShapeDeltasLitePositionsParallelJob
					{
						valueToApply = valueToApply,
						vertexDeltas = vertexDeltasLiteNA,
						calculatedVertexDeltas = calculatedVertexDeltasLiteNA
					}.Schedule(vertexDeltasLiteNA.Length, innerloopBatchCount);
				}
				else
				{
					calculateJobHandle = new CalculateBlendShapeDeltasPositionsNormalsTangentsParallelJob
					{
						valueToApply = valueToApply,
						vertexDeltas = vertexDeltasNA,
						calculatedVertexDeltas = calculatedVertexDeltasNA
					}.Schedule(vertexDeltasNA.Length, innerloopBatchCount);
				}
				calculateJobScheduled = true;
			}
			if (HasBoneDeltas && enableBoneDeltas)
			{
				calculateJob2Handle = new CalculateBlendShapeDeltasBoneJob
				{
					valueToApply = valueToApply,
					boneDeltas = boneDeltasNA,
					calculatedBoneDeltas = calculatedBoneDeltasNA
				}.Schedule();
				calculateJob2Scheduled = true;
			}
			if (HasBonePoseDeltas && enableBonePoseDeltas)
			{
				calculateJob3Handle = new CalculateBlendShapeDeltasBoneJob
				{
					valueToApply = valueToApply,
					boneDeltas = bonePoseDeltasNA,
					calculatedBoneDeltas = calculatedBonePoseDeltasNA
				}.Schedule();
				calculateJob3Scheduled = true;
			}
			return true;
		}

		/// <summary>
		/// Call after any Schedule method and before applying or reading the native buffers. It
		/// blocks until each pending job is done and clears that job's flag, so a new Schedule call
		/// can start again.
		/// </summary>
		public void FinishCalculateJob()
		{
			if (calculateJobScheduled)
			{
				calculateJobHandle.Complete();
				calculateJobScheduled = false;
			}
			if (calculateJob2Scheduled)
			{
				calculateJob2Handle.Complete();
				calculateJob2Scheduled = false;
			}
			if (calculateJob3Scheduled)
			{
				calculateJob3Handle.Complete();
				calculateJob3Scheduled = false;
			}
			// Records the value captured when the jobs were scheduled, not the current one. A
			// SetValue change made while the jobs ran therefore still differs from
			// _calculatedValue, and the next pass picks it up.
			_calculatedValue = setValueAtCalculateJobStart;
		}

		public bool RunApply(Vector3[] boneBlendShapePositionDeltas, Vector3[] boneBlendShapeRotationDeltas, bool[] boneBlendShapeDirtyMarkers, Vector3[] bonePoseBlendShapePositionDeltas, Vector3[] bonePoseBlendShapeRotationDeltas, bool[] bonePoseBlendShapeDirtyMarkers, Vector3[] outPositions, bool enableBoneDeltas = true, bool enableBonePoseDeltas = true)
		{
			// Adds the calculated buffers onto the caller's arrays with +=, so the same output
			// arrays can collect several shapes. Run a calculate at the current set value first;
			// otherwise the buffers still hold the previous step's deltas.
			if (!Valid || _appliedValue == _setValue)
			{
				return false;
			}
			if (HasVertexDeltas)
			{
				if (IsLite)
				{
					for (int i = 0; i < calculatedVertexDeltasLite.Length; i++)
					{
						// vertexIndex must be within outPositions. Several deltas may target the
						// same vertex, and each one adds to it.
						outPositions[calculatedVertexDeltasLite[i].vertexIndex] += calculatedVertexDeltasLite[i].positionDelta;
					}
				}
				else
				{
					for (int j = 0; j < calculatedVertexDeltas.Length; j++)
					{
						outPositions[calculatedVertexDeltas[j].vertexIndex] += calculatedVertexDeltas[j].positionDelta;
					}
				}
			}
			// Pass the same enable flags as the calculate pass. A pass disabled there leaves older
			// deltas in its buffers, and this would add them again.
			if (HasBoneDeltas && enableBoneDeltas)
			{
				// Bone indices must be valid for all three bone arrays, since each delta writes to
				// all of them at the same index.
				for (int k = 0; k < calculatedBoneDeltas.Length; k++)
				{
					boneBlendShapePositionDeltas[calculatedBoneDeltas[k].boneIndex] += calculatedBoneDeltas[k].positionDelta;
					boneBlendShapeRotationDeltas[calculatedBoneDeltas[k].boneIndex] += calculatedBoneDeltas[k].rotationDelta;
					// Marks each touched bone so the caller knows which bone entries need
					// recomposing. Indices must be valid for all three bone arrays.
					boneBlendShapeDirtyMarkers[calculatedBoneDeltas[k].boneIndex] = true;
				}
			}
			if (HasBonePoseDeltas && enableBonePoseDeltas)
			{
				for (int l = 0; l < calculatedBonePoseDeltas.Length; l++)
				{
					bonePoseBlendShapePositionDeltas[calculatedBonePoseDeltas[l].boneIndex] += calculatedBonePoseDeltas[l].positionDelta;
					bonePoseBlendShapeRotationDeltas[calculatedBonePoseDeltas[l].boneIndex] += calculatedBonePoseDeltas[l].rotationDelta;
					bonePoseBlendShapeDirtyMarkers[calculatedBonePoseDeltas[l].boneIndex] = true;
				}
			}
			// Records the weight now present in the outputs. The next apply waits for a new set
			// value and a calculate at that value.
			_appliedValue = _setValue;
			return true;
		}

		/// <summary>
		/// Also adds normal deltas for non-lite shapes. For lite shapes outNormals is not read, and
		/// only positions change.
		/// </summary>
		public bool RunApply(Vector3[] boneBlendShapePositionDeltas, Vector3[] boneBlendShapeRotationDeltas, bool[] boneBlendShapeDirtyMarkers, Vector3[] bonePoseBlendShapePositionDeltas, Vector3[] bonePoseBlendShapeRotationDeltas, bool[] bonePoseBlendShapeDirtyMarkers, Vector3[] outPositions, Vector3[] outNormals, bool enableBoneDeltas = true, bool enableBonePoseDeltas = true)
		{
			if (!Valid || _appliedValue == _setValue)
			{
				return false;
			}
			if (HasVertexDeltas)
			{
				if (IsLite)
				{
					for (int i = 0; i < calculatedVertexDeltasLite.Length; i++)
					{
						outPositions[calculatedVertexDeltasLite[i].vertexIndex] += calculatedVertexDeltasLite[i].positionDelta;
					}
				}
				else
				{
					for (int j = 0; j < calculatedVertexDeltas.Length; j++)
					{
						outPositions[calculatedVertexDeltas[j].vertexIndex] += calculatedVertexDeltas[j].positionDelta;
						outNormals[calculatedVertexDeltas[j].vertexIndex] += calculatedVertexDeltas[j].normalDelta;
					}
				}
			}
			if (HasBoneDeltas && enableBoneDeltas)
			{
				for (int k = 0; k < calculatedBoneDeltas.Length; k++)
				{
					boneBlendShapePositionDeltas[calculatedBoneDeltas[k].boneIndex] += calculatedBoneDeltas[k].positionDelta;
					boneBlendShapeRotationDeltas[calculatedBoneDeltas[k].boneIndex] += calculatedBoneDeltas[k].rotationDelta;
					boneBlendShapeDirtyMarkers[calculatedBoneDeltas[k].boneIndex] = true;
				}
			}
			if (HasBonePoseDeltas && enableBonePoseDeltas)
			{
				for (int l = 0; l < calculatedBonePoseDeltas.Length; l++)
				{
					bonePoseBlendShapePositionDeltas[calculatedBonePoseDeltas[l].boneIndex] += calculatedBonePoseDeltas[l].positionDelta;
					bonePoseBlendShapeRotationDeltas[calculatedBonePoseDeltas[l].boneIndex] += calculatedBonePoseDeltas[l].rotationDelta;
					bonePoseBlendShapeDirtyMarkers[calculatedBonePoseDeltas[l].boneIndex] = true;
				}
			}
			_appliedValue = _setValue;
			return true;
		}

		/// <summary>
		/// Adds positions, normals and tangents for non-lite shapes. Use it after a calculate that
		/// filled tangent deltas, or the tangent fields add whatever they held.
		/// </summary>
		public bool RunApply(Vector3[] boneBlendShapePositionDeltas, Vector3[] boneBlendShapeRotationDeltas, bool[] boneBlendShapeDirtyMarkers, Vector3[] bonePoseBlendShapePositionDeltas, Vector3[] bonePoseBlendShapeRotationDeltas, bool[] bonePoseBlendShapeDirtyMarkers, Vector3[] outPositions, Vector3[] outNormals, Vector4[] outTangents, bool enableBoneDeltas = true, bool enableBonePoseDeltas = true)
		{
			if (!Valid || _appliedValue == _setValue)
			{
				return false;
			}
			if (HasVertexDeltas)
			{
				if (IsLite)
				{
					for (int i = 0; i < calculatedVertexDeltasLite.Length; i++)
					{
						outPositions[calculatedVertexDeltasLite[i].vertexIndex] += calculatedVertexDeltasLite[i].positionDelta;
					}
				}
				else
				{
					for (int j = 0; j < calculatedVertexDeltas.Length; j++)
					{
						outPositions[calculatedVertexDeltas[j].vertexIndex] += calculatedVertexDeltas[j].positionDelta;
						outNormals[calculatedVertexDeltas[j].vertexIndex] += calculatedVertexDeltas[j].normalDelta;
						// The Vector3-to-Vector4 conversion sets w to 0, so the tangent's
						// handedness stays unchanged.
						outTangents[calculatedVertexDeltas[j].vertexIndex] += (Vector4)calculatedVertexDeltas[j].tangentDelta;
					}
				}
			}
			if (HasBoneDeltas && enableBoneDeltas)
			{
				for (int k = 0; k < calculatedBoneDeltas.Length; k++)
				{
					boneBlendShapePositionDeltas[calculatedBoneDeltas[k].boneIndex] += calculatedBoneDeltas[k].positionDelta;
					boneBlendShapeRotationDeltas[calculatedBoneDeltas[k].boneIndex] += calculatedBoneDeltas[k].rotationDelta;
					boneBlendShapeDirtyMarkers[calculatedBoneDeltas[k].boneIndex] = true;
				}
			}
			if (HasBonePoseDeltas && enableBonePoseDeltas)
			{
				for (int l = 0; l < calculatedBonePoseDeltas.Length; l++)
				{
					bonePoseBlendShapePositionDeltas[calculatedBonePoseDeltas[l].boneIndex] += calculatedBonePoseDeltas[l].positionDelta;
					bonePoseBlendShapeRotationDeltas[calculatedBonePoseDeltas[l].boneIndex] += calculatedBonePoseDeltas[l].rotationDelta;
					bonePoseBlendShapeDirtyMarkers[calculatedBonePoseDeltas[l].boneIndex] = true;
				}
			}
			_appliedValue = _setValue;
			return true;
		}

		/// <summary>
		/// Job counterpart of the positions-only RunApply. It adds the native calculated buffers
		/// onto the caller's native arrays and waits for each job before the next one starts. The
		/// native outputs belong to the caller and must stay allocated for the call.
		/// </summary>
		public bool RunApplyPositionsJob(NativeArray<Vector3> outBoneBlendShapePositionDeltas, NativeArray<Vector3> outBoneBlendShapeRotationDeltas, NativeArray<bool> outBoneBlendShapeDirtyMarkers, NativeArray<Vector3> outBonePoseBlendShapePositionDeltas, NativeArray<Vector3> outBonePoseBlendShapeRotationDeltas, NativeArray<bool> outBonePoseBlendShapeDirtyMarkers, NativeArray<Vector3> outPositions, bool enableBoneDeltas = true, bool enableBonePoseDeltas = true)
		{
			if (!Valid || _appliedValue == _setValue)
			{
				return false;
			}
			// Reads only the native calculated buffers, so it needs a job-based calculate and
			// InitRuntime in play mode; the managed buffers are not used here.
			if (HasVertexDeltas)
			{
				if (IsLite)
				{
					new ApplyDeltasLiteToVerticesPositionsJob
					{
						calculatedVertexDeltas = calculatedVertexDeltasLiteNA,
						outPositions = outPositions
					}.Schedule().Complete();
				}
				else
				{
					new ApplyDeltasToVerticesPositionsJob
					{
						calculatedVertexDeltas = calculatedVertexDeltasNA,
						outPositions = outPositions
					}.Schedule().Complete();
				}
			}
			// The same bone apply job serves bones and bone poses, each given its own result
			// buffer and output arrays.
			if (HasBoneDeltas && enableBoneDeltas)
			{
				new ApplyDeltasToBoneJob
				{
					calculatedBoneDeltas = calculatedBoneDeltasNA,
					outBoneBlendShapePositionDeltas = outBoneBlendShapePositionDeltas,
					outBoneBlendShapeRotationDeltas = outBoneBlendShapeRotationDeltas,
					outBoneBlendShapeDirtyMarkers = outBoneBlendShapeDirtyMarkers
				}.Schedule().Complete();
			}
			if (HasBonePoseDeltas && enableBonePoseDeltas)
			{
				new ApplyDeltasToBoneJob
				{
					calculatedBoneDeltas = calculatedBonePoseDeltasNA,
					outBoneBlendShapePositionDeltas = outBonePoseBlendShapePositionDeltas,
					outBoneBlendShapeRotationDeltas = outBonePoseBlendShapeRotationDeltas,
					outBoneBlendShapeDirtyMarkers = outBonePoseBlendShapeDirtyMarkers
				}.Schedule().Complete();
			}
			// As in the managed overloads, the applied weight follows the set value once all jobs
			// have finished.
			_appliedValue = _setValue;
			return true;
		}

		/// <summary>
		/// Job apply with normals for non-lite shapes. Lite shapes apply positions only and
		/// outNormals is left unchanged.
		/// </summary>
		public bool RunApplyPositionsNormalsJob(NativeArray<Vector3> outBoneBlendShapePositionDeltas, NativeArray<Vector3> outBoneBlendShapeRotationDeltas, NativeArray<bool> outBoneBlendShapeDirtyMarkers, NativeArray<Vector3> outBonePoseBlendShapePositionDeltas, NativeArray<Vector3> outBonePoseBlendShapeRotationDeltas, NativeArray<bool> outBonePoseBlendShapeDirtyMarkers, NativeArray<Vector3> outPositions, NativeArray<Vector3> outNormals, bool enableBoneDeltas = true, bool enableBonePoseDeltas = true)
		{
			if (!Valid || _appliedValue == _setValue)
			{
				return false;
			}
			if (HasVertexDeltas)
			{
				if (IsLite)
				{
					new ApplyDeltasLiteToVerticesPositionsJob
					{
						calculatedVertexDeltas = calculatedVertexDeltasLiteNA,
						outPositions = outPositions
					}.Schedule().Complete();
				}
				else
				{
					new ApplyDeltasToVerticesPositionsNormalsJob
					{
						calculatedVertexDeltas = calculatedVertexDeltasNA,
						outPositions = outPositions,
						outNormals = outNormals
					}.Schedule().Complete();
				}
			}
			if (HasBoneDeltas && enableBoneDeltas)
			{
				new ApplyDeltasToBoneJob
				{
					calculatedBoneDeltas = calculatedBoneDeltasNA,
					outBoneBlendShapePositionDeltas = outBoneBlendShapePositionDeltas,
					outBoneBlendShapeRotationDeltas = outBoneBlendShapeRotationDeltas,
					outBoneBlendShapeDirtyMarkers = outBoneBlendShapeDirtyMarkers
				}.Schedule().Complete();
			}
			if (HasBonePoseDeltas && enableBonePoseDeltas)
			{
				new ApplyDeltasToBoneJob
				{
					calculatedBoneDeltas = calculatedBonePoseDeltasNA,
					outBoneBlendShapePositionDeltas = outBonePoseBlendShapePositionDeltas,
					outBoneBlendShapeRotationDeltas = outBonePoseBlendShapeRotationDeltas,
					outBoneBlendShapeDirtyMarkers = outBonePoseBlendShapeDirtyMarkers
				}.Schedule().Complete();
			}
			_appliedValue = _setValue;
			return true;
		}

		/// <summary>
		/// Job apply with positions, normals and tangents for non-lite shapes. It pairs with the
		/// tangent variants of the job calculates.
		/// </summary>
		public bool RunApplyPositionsNormalsTangentsJob(NativeArray<Vector3> outBoneBlendShapePositionDeltas, NativeArray<Vector3> outBoneBlendShapeRotationDeltas, NativeArray<bool> outBoneBlendShapeDirtyMarkers, NativeArray<Vector3> outBonePoseBlendShapePositionDeltas, NativeArray<Vector3> outBonePoseBlendShapeRotationDeltas, NativeArray<bool> outBonePoseBlendShapeDirtyMarkers, NativeArray<Vector3> outPositions, NativeArray<Vector3> outNormals, NativeArray<Vector4> outTangents, bool enableBoneDeltas = true, bool enableBonePoseDeltas = true)
		{
			if (!Valid || _appliedValue == _setValue)
			{
				return false;
			}
			if (HasVertexDeltas)
			{
				if (IsLite)
				{
					new ApplyDeltasLiteToVerticesPositionsJob
					{
						calculatedVertexDeltas = calculatedVertexDeltasLiteNA,
						outPositions = outPositions
					}.Schedule().Complete();
				}
				else
				{
					new ApplyDeltasToVerticesPositionsNormalsTangentsJob
					{
						calculatedVertexDeltas = calculatedVertexDeltasNA,
						outPositions = outPositions,
						outNormals = outNormals,
						outTangents = outTangents
					}.Schedule().Complete();
				}
			}
			if (HasBoneDeltas && enableBoneDeltas)
			{
				new ApplyDeltasToBoneJob
				{
					calculatedBoneDeltas = calculatedBoneDeltasNA,
					outBoneBlendShapePositionDeltas = outBoneBlendShapePositionDeltas,
					outBoneBlendShapeRotationDeltas = outBoneBlendShapeRotationDeltas,
					outBoneBlendShapeDirtyMarkers = outBoneBlendShapeDirtyMarkers
				}.Schedule().Complete();
			}
			if (HasBonePoseDeltas && enableBonePoseDeltas)
			{
				new ApplyDeltasToBoneJob
				{
					calculatedBoneDeltas = calculatedBonePoseDeltasNA,
					outBoneBlendShapePositionDeltas = outBonePoseBlendShapePositionDeltas,
					outBoneBlendShapeRotationDeltas = outBonePoseBlendShapeRotationDeltas,
					outBoneBlendShapeDirtyMarkers = outBonePoseBlendShapeDirtyMarkers
				}.Schedule().Complete();
			}
			_appliedValue = _setValue;
			return true;
		}
	}
}
