/*
 * Builds one toggle param for each attachment that is compatible with each receiver on this
 * object's AddonGameObject. It turns toggle changes into instance creation, attach and detach
 * through the shared prefabLoaderMaster on AddonManagerControllablesSet.singleton. Three maps hold
 * the shared state: the instance for each GUID and receiver pair, and the param and the receiver
 * for each GUID. RebuildAttachments fills the param and receiver maps, so the calls that work by
 * GUID only find attachments after it has run. An interactive toggle change registers an undo
 * record before it acts, while a non-interactive one just acts. The loader's attach and detach
 * callbacks set the toggle without firing callbacks, so the toggle follows the instance's real
 * state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UltimateCore;

namespace SOLVEREN
{
	public class AttachmentsControllablesSet : ControllablesSet
	{
		/// <summary>
		/// Keyed by GUID, a colon and the receiver's hash code. For example, GUID "g1" on a
		/// receiver whose hash is 42 gives "g1:42", so one GUID on two receivers gets two
		/// instances.
		/// </summary>
		protected Dictionary<string, GameObject> attachmentPairToInstance = new Dictionary<string, GameObject>();
		/// <summary>
		/// One toggle per GUID, filled by RebuildAttachments and used to find a toggle by its GUID.
		/// </summary>
		protected Dictionary<string, ParamToggleItem> attachmentGUIDToParam = new Dictionary<string, ParamToggleItem>();
		/// <summary>
		/// The receiver each GUID was built for; both param handlers index it with the param's Id.
		/// </summary>
		protected Dictionary<string, AttachmentReceiver> attachmentGUIDToReceiver = new Dictionary<string, AttachmentReceiver>();

		/// <summary>
		/// The toggles from the last rebuild; scanned to find which attachments are currently on.
		/// </summary>
		protected List<Controllable> controllables = new List<Controllable>();

		protected override bool ShouldCreateActiveParamsGroup
		{
			get
			{
				return true;
			}
		}

		protected PrefabLoaderFromGUID GetAttachmentInstance(string attachmentGUID, AttachmentReceiver attachmentReceiver)
		{
			string attachmentPairKey = attachmentGUID + ":" + attachmentReceiver.GetHashCode();
			GameObject go;
			if(attachmentPairToInstance.TryGetValue(attachmentPairKey, out go) && go != null)
			{
				PrefabLoaderFromGUID prefabLoaderFromGUID = go.GetComponent<PrefabLoaderFromGUID>();
				if (prefabLoaderFromGUID != null && prefabLoaderFromGUID.Instance != null)
				{
					return prefabLoaderFromGUID;
				}
			}
			return null;

		}

		/// <summary>
		/// Only asks the loader to detach; the instance and its map entry stay, so a later
		/// GetOrCreateAttachmentInstance can reattach the same object.
		/// </summary>
		protected void DetachAttachmentInstance(string attachmentGUID, AttachmentReceiver attachmentReceiver)
		{
			string attachmentPairKey = attachmentGUID + ":" + attachmentReceiver.GetHashCode();
			GameObject go;
			if(attachmentPairToInstance.TryGetValue(attachmentPairKey, out go))
			{
				PrefabLoaderFromGUID prefabLoaderFromGUID = go.GetComponent<PrefabLoaderFromGUID>();
				if (prefabLoaderFromGUID != null)
				{
					AddonManagerControllablesSet.singleton.prefabLoaderMaster.DetachAttachment(prefabLoaderFromGUID.Instance, attachmentReceiver);
				}
			}
		}

		protected void RemoveAttachmentInstance(string attachmentGUID, AttachmentReceiver attachmentReceiver)
		{
			string attachmentPairKey = attachmentGUID + ":" + attachmentReceiver.GetHashCode();
			GameObject go;
			if(attachmentPairToInstance.TryGetValue(attachmentPairKey, out go))
			{
				PrefabLoaderFromGUID prefabLoaderFromGUID = go.GetComponent<PrefabLoaderFromGUID>();
				if (prefabLoaderFromGUID != null)
				{
					AddonManagerControllablesSet.singleton.prefabLoaderMaster.DestroyInstance(prefabLoaderFromGUID);
				}
				attachmentPairToInstance.Remove(attachmentPairKey);
			}
		}

		/// <summary>
		/// Passed to the loader as the creation callback; it copies the addon metadata into the new
		/// object. If the GUID has no metadata, the object's info is left unset.
		/// </summary>
		protected void AttachmentCreated(string GUID, AddonObject attachment)
		{
			AddonManagerControllablesSet.AddonMetaData metaData = AddonManagerControllablesSet.singleton.GetAddonMetaData(GUID);
			if(metaData != null) 
			{
				attachment.FillAddonInfo(metaData.assetName, metaData.displayName, metaData.creator, metaData.addonName, metaData.addonVersion);
			}
		}

		/// <summary>
		/// ValueNoCallback updates the toggle without firing its change handlers, which would
		/// otherwise call back into attach.
		/// </summary>
		protected void AttachmentAttached(Attachment attachment)
		{
			ParamToggleItem param;
			if (attachmentGUIDToParam.TryGetValue(attachment.AssetGUID, out param))
			{
				param.ValueNoCallback = true;
			}
		}

		protected void AttachmentDetached(Attachment attachment)
		{
			ParamToggleItem param;
			if (attachmentGUIDToParam.TryGetValue(attachment.AssetGUID, out param))
			{
				param.ValueNoCallback = false;
			}
		}

		/// <summary>
		/// If the pair already has an entry, this reattaches the existing instance, but only once
		/// its Instance is loaded; otherwise it does nothing. A new pair is created through the
		/// loader and stored at once, so a repeat call before loading finishes takes the first
		/// branch and does nothing.
		/// </summary>
		protected void GetOrCreateAttachmentInstance(string attachmentGUID, AttachmentReceiver attachmentReceiver)
		{
			string attachmentPairKey = attachmentGUID + ":" + attachmentReceiver.GetHashCode();
			GameObject go;
			if(attachmentPairToInstance.TryGetValue(attachmentPairKey, out go))
			{
				PrefabLoaderFromGUID prefabLoaderFromGUID = go.GetComponent<PrefabLoaderFromGUID>();
				if (prefabLoaderFromGUID != null && prefabLoaderFromGUID.Instance != null)
				{
					AddonManagerControllablesSet.singleton.prefabLoaderMaster.AttachAttachment(prefabLoaderFromGUID.Instance, attachmentReceiver);
				}
			}
			else
			{
				GameObject newInstance = AddonManagerControllablesSet.singleton.prefabLoaderMaster.CreateAttachmentInstance(attachmentGUID, attachmentReceiver, 
					new PrefabLoaderMaster.OnObjectCreated(AttachmentCreated), 
					AttachmentAttached, 
					AttachmentDetached);
				PrefabLoaderFromGUID prefabLoaderFromGUID = newInstance.GetComponent<PrefabLoaderFromGUID>();
				attachmentPairToInstance.Add(attachmentPairKey, newInstance);
			}
			
		}

		/// <summary>
		/// Acts without registering undo. Every toggle's Id was entered in attachmentGUIDToReceiver
		/// when the toggle was built, so the indexer finds it.
		/// </summary>
		protected void OnAttachmentParamChangedNonInteractive(ParamBool attachmentParam)
		{
			if (attachmentParam.Value)
			{
				GetOrCreateAttachmentInstance(attachmentParam.Id, attachmentGUIDToReceiver[attachmentParam.Id]);
			}
			else
			{
				DetachAttachmentInstance(attachmentParam.Id, attachmentGUIDToReceiver[attachmentParam.Id]);
			}
		}

		/// <summary>
		/// On attach, this records the other toggles that are currently on before acting, so that
		/// undo can switch them back on after detaching this one. The undo record is registered
		/// before the attach happens.
		/// </summary>
		protected void OnAttachmentParamChangedInteractive(ParamBool attachmentParam)
		{
			if (attachmentParam.Value)
			{
				List<string> beginAttachedGUIDs = new List<string>();
				foreach(Controllable controllable in controllables)
				{
					ParamToggleItem paramToggleItem = controllable as ParamToggleItem;
					if(paramToggleItem != null && paramToggleItem != attachmentParam && paramToggleItem.Value)
					{
						beginAttachedGUIDs.Add(paramToggleItem.Id);
					}
				}
				AttachmentAttachedStateChange attachmentAttachedStateChange = new AttachmentAttachedStateChange(this, attachmentParam.Id, beginAttachedGUIDs);
				UndoManager.RegisterStateChange(attachmentAttachedStateChange);
				GetOrCreateAttachmentInstance(attachmentParam.Id, attachmentGUIDToReceiver[attachmentParam.Id]);
			}
			else
			{
				// The begin value is !Value (true) and the end value is Value (false): the change
				// from attached to detached.
				ParamBoolStateChange attachmentDetachedStateChange = new ParamBoolStateChange(attachmentParam, !attachmentParam.Value, attachmentParam.Value);
				UndoManager.RegisterStateChange(attachmentDetachedStateChange);
				DetachAttachmentInstance(attachmentParam.Id, attachmentGUIDToReceiver[attachmentParam.Id]);
			}
		}

		/// <summary>
		/// Used by AttachmentAttachedStateChange. An unknown GUID logs an error and changes
		/// nothing, as in the three methods below.
		/// </summary>
		public void AttachAttachmentNonInteractive(string attachmentGUID)
		{
			ParamToggleItem param;
			if (attachmentGUIDToParam.TryGetValue(attachmentGUID, out param))
			{
				param.Value = true;
			}
			else
			{
				Debug.LogError("Could not find attachment receiver for " + attachmentGUID);
			}
		}

		/// <summary>
		/// Sets ValueInteractive rather than Value; the other attach path is
		/// AttachAttachmentNonInteractive.
		/// </summary>
		public void AttachAttachmentInteractive(string attachmentGUID)
		{
			ParamToggleItem param;
			if (attachmentGUIDToParam.TryGetValue(attachmentGUID, out param))
			{
				param.ValueInteractive = true;
			}
			else
			{
				Debug.LogError("Could not find attachment receiver for " + attachmentGUID);
			}
		}
			
		public void DetachAttachmentNonInteractive(string attachmentGUID)
		{
			ParamToggleItem param;
			if (attachmentGUIDToParam.TryGetValue(attachmentGUID, out param))
			{
				param.Value = false;
			}
			else
			{
				Debug.LogError("Could not find attachment receiver for " + attachmentGUID);
			}
		}

		public void DetachAttachmentInteractive(string attachmentGUID)
		{
			ParamToggleItem param;
			if (attachmentGUIDToParam.TryGetValue(attachmentGUID, out param))
			{
				param.ValueInteractive = false;
			}
			else
			{
				Debug.LogError("Could not find attachment receiver for " + attachmentGUID);
			}
		}

		/// <summary>
		/// A coroutine that creates the instance for the GUID's receiver, then yields once per
		/// frame until the creation callback sets completed. A caller that yields on it resumes
		/// once the addon info is filled. An unknown GUID ends it at once. The pair must not
		/// already be in the map, because Dictionary.Add throws on a duplicate key.
		/// </summary>
		public IEnumerator CreateAttachmentInstanceAsync(string attachmentGUID)
		{
			AttachmentReceiver foundReceiver;
			if (attachmentGUIDToReceiver.TryGetValue(attachmentGUID, out foundReceiver))
			{
				bool completed = false;
				GameObject newInstance = AddonManagerControllablesSet.singleton.prefabLoaderMaster.CreateAttachmentInstance(attachmentGUID, foundReceiver, 
					(string assetGUID, AddonObject addonObject) => 
					{
						AttachmentCreated(assetGUID, addonObject);
						completed = true;
					},
					AttachmentAttached,
					AttachmentDetached);
					
				string attachmentKey = attachmentGUID + ":" + foundReceiver.GetHashCode();
				attachmentPairToInstance.Add(attachmentKey, newInstance);
				while(!completed)
				{
					yield return null;
				}
			}
		}

		/// <summary>
		/// For each receiver, this creates or reattaches every compatible attachment whose metadata
		/// has autoLoad set. It goes straight to the loader, so no undo record is made; a toggle
		/// changes only through the AttachmentAttached callback.
		/// </summary>
		public virtual void AutoLoadAttachments()
		{
			AddonGameObject addonGameObject = GetComponent<AddonGameObject>();
			if (addonGameObject != null && AddonManagerControllablesSet.singleton != null)
			{
				foreach(AttachmentReceiver attachmentReceiver in addonGameObject.AttachmentReceivers)
				{
					HashSet<AddonManagerControllablesSet.AddonMetaData> attachments = AddonManagerControllablesSet.singleton.GetCompatibleAttachments(attachmentReceiver);
					if (attachments != null)
					{
						foreach(AddonManagerControllablesSet.AddonMetaData attachmentMetaData in attachments)
						{
							if (attachmentMetaData.autoLoad)
							{
								GetOrCreateAttachmentInstance(attachmentMetaData.GUID, attachmentReceiver);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the GUIDs of the toggles that are on, in build order; the list is empty before
		/// any rebuild.
		/// </summary>
		public List<string> GetLoadedAttachmentGUIDs()
		{
			List<string> loadedAttachmentGUIDs = new List<string>();

			foreach(Controllable controllable in controllables)
			{
				ParamToggleItem paramToggleItem = controllable as ParamToggleItem;
				if(paramToggleItem != null)
				{
					if (paramToggleItem.Value)
					{
						loadedAttachmentGUIDs.Add(paramToggleItem.Id);
					}
				}
			}
			return loadedAttachmentGUIDs;
		}

		public AttachmentReceiver GetAttachmentReceiver(string attachmentGUID)
		{
			AttachmentReceiver receiver;
			if(attachmentGUIDToReceiver.TryGetValue(attachmentGUID, out receiver))
			{
				return receiver;
			}
			return null;
		}

		/// <summary>
		/// Returns null when the GUID has no receiver.
		/// </summary>
		public string GetAttachmentReceiverFullCompatibilityID(string attachmentGUID)
		{
			AttachmentReceiver receiver;
			if (attachmentGUIDToReceiver.TryGetValue(attachmentGUID, out receiver))
			{
				return receiver.FullCompatibilityID;
			}
			return null;
		}

		/// <summary>
		/// Only the toggle list is cleared; the three maps keep old entries unless a GUID is seen
		/// again.
		/// </summary>
		public virtual void RebuildAttachments()
		{
			controllables.Clear();
			AddonGameObject addonGameObject = GetComponent<AddonGameObject>();
			if (addonGameObject != null && AddonManagerControllablesSet.singleton != null)
			{
				foreach(AttachmentReceiver attachmentReceiver in addonGameObject.AttachmentReceivers)
				{
					HashSet<AddonManagerControllablesSet.AddonMetaData> attachments = AddonManagerControllablesSet.singleton.GetCompatibleAttachments(attachmentReceiver);
					if (attachments != null)
					{
						foreach(AddonManagerControllablesSet.AddonMetaData attachmentMetaData in attachments)
						{
							// Adds a tag for the group and for every ancestor folder of it. For
							// example, group "Hair/Long" by creator "Maker" gives "By
							// Creator/Maker", "All/Hair/Long", "By Creator/Maker/Hair/Long", then
							// "All/Hair" and "By Creator/Maker/Hair".
							List<string> searchTags = new List<string>();
							if(!string.IsNullOrEmpty(attachmentMetaData.creator))
								searchTags.Add("By Creator/" + attachmentMetaData.creator);
							if(!string.IsNullOrEmpty(attachmentMetaData.group))
							{
								searchTags.Add("All/" + attachmentMetaData.group);

								if (!string.IsNullOrEmpty(attachmentMetaData.creator))
									searchTags.Add("By Creator/" + attachmentMetaData.creator + "/" + attachmentMetaData.group);

								string[] sp = attachmentMetaData.group.Split('/');
								if(sp.Length > 1)
								{
									string accum = "";
									for (int i=0;i<sp.Length-1;i++)
									{
										if (accum != "")
											accum = accum + "/" + sp[i];
										else
											accum = sp[i];

										searchTags.Add("All/" + accum);

										if (!string.IsNullOrEmpty(attachmentMetaData.creator))
											searchTags.Add("By Creator/" + attachmentMetaData.creator + "/" + accum);
									}
								}
							}
							ParamToggleItem param = new ParamToggleItem(
								this, 
								attachmentMetaData.GUID, 
								"Attachment", 
								attachmentMetaData.displayName, 
								false, 
								attachmentMetaData.creator, 
								attachmentMetaData.addonVersion, 
								attachmentMetaData.category,
								attachmentMetaData.thumbnailGUID,
								"All", 
								searchTags, 
								true);
							// Paired with the interactive listener below, which registers its own
							// undo records.
							param.useCustomInteractiveUndo = true;
							param.OnValueChangedInteractive.AddListener(OnAttachmentParamChangedInteractive);
							param.OnValueChangedNonInteractive.AddListener(OnAttachmentParamChangedNonInteractive);
							controllables.Add(param);
							// Each GUID maps to one param and one receiver. A repeat across
							// receivers or rebuilds replaces the earlier entry.
							attachmentGUIDToParam[attachmentMetaData.GUID] = param;
							attachmentGUIDToReceiver[attachmentMetaData.GUID] = attachmentReceiver;
						}
					}
				}
			}
			// InitControllables returns null, so the toggles reach the base only through this
			// call.
			RebuildControllablesFrom(controllables);
		}

		protected override List<Controllable> InitControllables()
		{
			return null;
		}

		/// <summary>
		/// Sets the id to "Addons" only when none is set.
		/// </summary>
		protected virtual void Reset()
		{
			if (string.IsNullOrEmpty(_id))
			{
				_id = "Addons";
			}
		}
		
		public override void Awake()
		{
			// The guard stops a second Awake from running base.Awake again; excludeFromStore is
			// already set when base.Awake runs.
			if (!awakeCalled)
			{
				// We don't want to be part of store / restore as there is a separate mechanism for attachments which would conflict
				excludeFromStore = true;
				base.Awake();
			}
		}

		/// <summary>
		/// Destroys every instance object still in the map. Entries whose object was already
		/// destroyed compare equal to null and are skipped.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			foreach(GameObject go in attachmentPairToInstance.Values)
			{
				if (go != null)
				{
					GameObject.Destroy(go);
				}
			}
		}
	}
}
