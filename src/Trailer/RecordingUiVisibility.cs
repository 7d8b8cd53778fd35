/*
 * Hides all UI while enabled by giving the topmost UI root above each canvas a CanvasGroup at
 * alpha zero, then restores the saved group state when disabled. SetHidden is the entry point.
 * Hiding creates one host object that persists across scenes and holds this component; it hides at
 * once and again before every canvas render pass, so canvases that appear later are caught too.
 * Unhiding disables and destroys the host, and OnDisable puts the groups back. The static
 * _instance is the shared state that IsHidden reads.
 */
using System.Collections.Generic;
using Bralezo.Scripts.Menus.Popups;
using UnityEngine;

namespace Bralezo.Scripts.Trailer
{
	public class RecordingUiVisibility : MonoBehaviour
	{
		/// <summary>
		/// Reads as hidden only while the instance exists and is active and enabled; if OnEnable or
		/// HideUi disable it because the tools are unavailable, this reads as not hidden.
		/// </summary>
		public static bool IsHidden => _instance != null && _instance.isActiveAndEnabled;

		public static void SetHidden(bool hidden)
		{
			if (hidden)
			{
				// This runs before the equality check, so availability is requested even when the
				// UI is already hidden.
				RecordingTools.EnsureAvailable();
			}

			if (hidden == IsHidden)
			{
				return;
			}

			if (hidden)
			{
				GameObject gameObject = new GameObject("Recording UI Visibility");
				// The host survives scene loads, so canvases in newly loaded scenes are hidden
				// too.
				DontDestroyOnLoad(gameObject);
				_instance = gameObject.AddComponent<RecordingUiVisibility>();
				_instance.HideUi();
			}
			else
			{
				GameObject instanceObject = _instance.gameObject;
				// Disabling first runs OnDisable at once, restoring the groups and clearing
				// _instance, because Destroy only takes effect later in the frame.
				_instance.enabled = false;
				Destroy(instanceObject);
			}
		}

		private static RecordingUiVisibility _instance;

		/// <summary>
		/// Keyed by UI root, each entry holds that root's group and its state before hiding, so
		/// every root is captured once and restored once.
		/// </summary>
		private readonly Dictionary<Transform, RootGroupState> _rootGroups = new Dictionary<Transform, RootGroupState>();
		/// <summary>
		/// These groups had ignoreParentGroups switched off; a group that ignores its parents would
		/// stay visible under a root at alpha zero.
		/// </summary>
		private readonly HashSet<CanvasGroup> _groupsIgnoringParents = new HashSet<CanvasGroup>();
		/// <summary>
		/// A reused scratch list, needed because keys can't be removed from the dictionary while it
		/// is being enumerated.
		/// </summary>
		private readonly List<Transform> _destroyedRoots = new List<Transform>();

		private void OnEnable()
		{
			if (!RecordingTools.IsAvailable)
			{
				enabled = false;
				return;
			}
			Canvas.preWillRenderCanvases += HideUi;
		}

		private void OnDisable()
		{
			Canvas.preWillRenderCanvases -= HideUi;
			foreach (RootGroupState state in _rootGroups.Values)
			{
				CanvasGroup group = state.Group;
				if (group == null)
				{
					continue;
				}
				group.alpha = state.OriginalAlpha;
				group.enabled = state.OriginalEnabled;
				// An added group is disabled before Destroy so it stops fading the root within
				// this frame, since Destroy is deferred.
				if (state.Added)
				{
					group.enabled = false;
					Destroy(group);
				}
			}
			foreach (CanvasGroup group in _groupsIgnoringParents)
			{
				if (group != null)
				{
					// Only groups found with the flag set are in this set, so setting it back to
					// true restores their original value.
					group.ignoreParentGroups = true;
				}
			}
			_rootGroups.Clear();
			_groupsIgnoringParents.Clear();
			if (_instance == this)
			{
				_instance = null;
			}
		}

		private void HideUi()
		{
			if (!RecordingTools.IsAvailable)
			{
				enabled = false;
				return;
			}
			// Inactive canvases are included so they are already hidden when they are activated.
			foreach (Canvas canvas in FindObjectsByType<Canvas>(FindObjectsInactive.Include))
			{
				Transform root = FindUiRoot(canvas.transform);
				// The entry is rebuilt when its stored group was destroyed, because Unity's null
				// check is true for destroyed objects.
				if (!_rootGroups.TryGetValue(root, out RootGroupState state) || state.Group == null)
				{
					CanvasGroup existingGroup = root.GetComponent<CanvasGroup>();
					bool added = existingGroup == null;
					if (added)
					{
						existingGroup = root.gameObject.AddComponent<CanvasGroup>();
					}
					state = new RootGroupState
					{
						Group = existingGroup,
						OriginalAlpha = existingGroup.alpha,
						OriginalEnabled = existingGroup.enabled,
						Added = added
					};
					_rootGroups[root] = state;
				}
				// This is applied on every pass, so anything that resets alpha is overridden again
				// before the next render.
				state.Group.enabled = true;
				state.Group.alpha = 0f;
			}
			foreach (CanvasGroup group in FindObjectsByType<CanvasGroup>(FindObjectsInactive.Include))
			{
				if (group.ignoreParentGroups)
				{
					_groupsIgnoringParents.Add(group);
					group.ignoreParentGroups = false;
				}
			}
			// Destroyed roots compare equal to null, so entries for roots that went away with
			// their scene are dropped here.
			_destroyedRoots.Clear();
			foreach (Transform root in _rootGroups.Keys)
			{
				if (root == null)
				{
					_destroyedRoots.Add(root);
				}
			}
			foreach (Transform root in _destroyedRoots)
			{
				_rootGroups.Remove(root);
			}
			_groupsIgnoringParents.RemoveWhere(group => group == null);
		}

		/// <summary>
		/// Walks all the way up and keeps the outermost ancestor that is a RectTransform or has a
		/// PopupManager. For example, a canvas under a RectTransform panel, under a plain
		/// Transform, under a PopupManager object resolves to the PopupManager object; a canvas
		/// with no such ancestor is its own root.
		/// </summary>
		private static Transform FindUiRoot(Transform canvasTransform)
		{
			Transform root = canvasTransform;
			for (Transform parent = canvasTransform.parent; parent != null; parent = parent.parent)
			{
				if (parent is RectTransform || parent.GetComponent<PopupManager>() != null)
				{
					root = parent;
				}
			}
			return root;
		}

		/// <summary>
		/// Added marks a group that HideUi created itself, which OnDisable destroys instead of
		/// keeping.
		/// </summary>
		private sealed class RootGroupState
		{
			public CanvasGroup Group;
			public float OriginalAlpha;
			public bool OriginalEnabled;
			public bool Added;
		}
	}
}
