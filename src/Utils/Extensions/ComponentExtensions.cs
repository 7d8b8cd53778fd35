using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bralezo.Scripts.Utils.Extensions
{
    /// <summary>
    /// Extension methods for components and game objects.
    /// </summary>
    public static class ComponentExtensions
    {
        /// <summary>
        /// Controls how a transform participates in a component search.
        /// Flags-capable for future composition; only the values below are defined today (no mixed semantics).
        /// </summary>
        [Flags]
        public enum ComponentTransformInstruction
        {
            /// <summary>Skip this transform and all of its descendants.</summary>
            Skip = 0,

            /// <summary>Check this transform's own components; do not traverse children.</summary>
            IncludeSelf = 1 << 0,

            /// <summary>Traverse children only; do not check this transform's own components.</summary>
            IncludeChildren = 1 << 1,

            /// <summary>Check this transform and continue into children.</summary>
            Include = IncludeSelf | IncludeChildren
        }

        /// <summary>
        /// Default filter when no predicate is given: every non-root transform is checked and its
        /// children are visited. The lambda is static, so the delegate is created once.
        /// </summary>
        private static readonly Func<Transform, ComponentTransformInstruction> AlwaysContinue =
            static _ => ComponentTransformInstruction.Include;

        #region Find first component within hierarchy

        /// <summary>
        /// Finds the first component of type <typeparamref name="T"/> on this object or its descendants, depth-first.
        /// </summary>
        /// <typeparam name="T">Component type to search for.</typeparam>
        /// <param name="root">Component whose <see cref="Component.transform"/> is the search root.</param>
        /// <param name="includeInactive">When <see langword="true"/>, also traverses inactive GameObjects.</param>
        /// <param name="predicate">
        /// Optional per-transform filter. Invoked for each transform visited except <paramref name="root"/>.
        /// May be <see langword="null"/> for unrestricted search.
        /// </param>
        /// <param name="rootInstruction">Controls how <paramref name="root"/> itself is handled.</param>
        public static T FindComponent<T>(
            this Component root,
            bool includeInactive = false,
            Func<Transform, ComponentTransformInstruction> predicate = null,
            ComponentTransformInstruction rootInstruction = ComponentTransformInstruction.Include)
        {
            // Unity's overloaded == treats a destroyed component as null too, so that case also
            // throws here.
            if (root == null)
                throw new ArgumentNullException(nameof(root));

            // The predicate is never applied to the root; rootInstruction decides how the root is
            // handled.
            Func<Transform, ComponentTransformInstruction> check = predicate ?? AlwaysContinue;
            T result = default;
            // The local function captures result and fills it in as the recursion runs.
            FindComponentInternal(root.transform, true);
            return result;

            void FindComponentInternal(Transform t, bool isRoot)
            {
                // An inactive object makes all its descendants inactive in hierarchy, so returning
                // here prunes the whole subtree. The root is included: an inactive root yields
                // default unless includeInactive is set.
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                    return;

                // Skip is 0, and HasFlag is always true for 0, so only the two single-bit flags
                // are tested below.
                ComponentTransformInstruction instruction = isRoot ? rootInstruction : check(t);

                // Assigns only when IncludeSelf is set; IncludeChildren alone leaves this
                // transform's own components unchecked.
                if (instruction.HasFlag(ComponentTransformInstruction.IncludeSelf))
                    result = t.GetComponent<T>();

                // A match on this transform ends this branch before its children are visited.
                if (result != null)
                    return;

                if (instruction.HasFlag(ComponentTransformInstruction.IncludeChildren))
                {
                    // Children are visited in sibling order, each fully before the next.
                    int childCount = t.childCount;
                    for (int i = 0; i < childCount && result == null; i++)
                        FindComponentInternal(t.GetChild(i), false);
                }
            }
        }
        #endregion

        #region Find all components within hierarchy

        /// <summary>
        /// Finds all components of type <typeparamref name="T"/> on this object or its descendants, depth-first.
        /// </summary>
        /// <typeparam name="T">Component type to search for.</typeparam>
        /// <param name="root">Component whose <see cref="Component.transform"/> is the search root.</param>
        /// <param name="results">Cleared first; receives matches in pre-order (self before descendants).</param>
        /// <param name="includeInactive">When <see langword="true"/>, also traverses inactive GameObjects.</param>
        /// <param name="predicate">
        /// Optional per-transform filter. Invoked for each transform visited except <paramref name="root"/>.
        /// May be <see langword="null"/> for unrestricted search.
        /// </param>
        /// <param name="rootInstruction">Controls how <paramref name="root"/> itself is handled.</param>
        public static void FindComponents<T>(
            this Component root,
            List<T> results,
            bool includeInactive = false,
            Func<Transform, ComponentTransformInstruction> predicate = null,
            ComponentTransformInstruction rootInstruction = ComponentTransformInstruction.Include)
        {
            // results must be non-null as well, because Clear below dereferences it.
            if (root == null)
                throw new ArgumentNullException(nameof(root));

            Func<Transform, ComponentTransformInstruction> check = predicate ?? AlwaysContinue;

            // One pooled buffer serves every transform visited; using returns it to the pool when
            // the method exits, including on exceptions.
            using var cache = ListPool.Get<T>();
            // Clearing first means results hold only this search's matches.
            results.Clear();
            FindComponentsInternal(root.transform, true);

            void FindComponentsInternal(Transform t, bool isRoot)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                    return;

                ComponentTransformInstruction instruction = isRoot ? rootInstruction : check(t);

                if (instruction.HasFlag(ComponentTransformInstruction.IncludeSelf))
                {
                    // GetComponents with a list clears that list first, so the buffer holds just
                    // this transform's components.
                    t.GetComponents(cache.Data);
                    // Own components are added before descending, which gives pre-order results.
                    results.AddRange(cache.Data);
                }

                // With IncludeSelf alone, the search stops at this transform.
                if (instruction.HasFlag(ComponentTransformInstruction.IncludeChildren))
                {
                    int childCount = t.childCount;
                    for (int i = 0; i < childCount; i++)
                        FindComponentsInternal(t.GetChild(i), false);
                }
            }
        }

        #endregion
        
        
        /// <summary>
        /// Checks whether a component of type T exists on the target component.
        /// </summary>
        /// <typeparam name="T">The generic type T representing the desired component to find</typeparam>
        /// <param name="component">The target component to check from</param>
        /// <returns>True if component found on target game object, false otherwise</returns>
        public static bool HasComponent<T>(this Component component) => component.TryGetComponent<T>(out _);
        
        #region Find all components within hierarchy - ignoring the component on which the method is called
        


        /// <summary>
        /// Collects components of type <typeparamref name="T"/> on <paramref name="root"/>'s children only, depth-first.
        /// <paramref name="root"/>'s own components are not included.
        /// </summary>
        /// <typeparam name="T">Component type to collect.</typeparam>
        /// <param name="root">Parent whose children are traversed; its own components are not included.</param>
        /// <param name="results">List that receives matches (not cleared; typically empty or reused deliberately).</param>
        /// <param name="includeInactive">When <see langword="true"/>, also traverses inactive descendants.</param>
        /// <param name="excludeSubtreePredicate">
        /// Optional. Invoked once per child (not for <paramref name="root"/> itself), after that child's own components
        /// have been collected. When it returns <see langword="true"/>, that child's descendants are skipped.
        /// When it returns <see langword="false"/> or is <see langword="null"/>, the subtree is traversed normally.
        /// </param>
        public static void GetComponentsInChildrenOnly<T>(
            this Component root,
            List<T> results,
            bool includeInactive = false,
            Func<Transform, bool> excludeSubtreePredicate = null)
        {
            // Checked up front, so failures surface before any traversal.
            if (root == null)
                throw new ArgumentNullException(nameof(root));
            if (results == null)
                throw new ArgumentNullException(nameof(results));

            // A pooled list comes back empty, so the root's AddRange below adds nothing.
            using var cache = ListPool.Get<T>();
            CollectOnly(root.transform, true);
            
            void CollectOnly(Transform t, bool isRoot)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                    return;

                // The root's components are never fetched, which is what excludes them.
                if (!isRoot)
                    t.GetComponents(cache.Data);

                // For a non-root transform the buffer was just refilled, so no stale entries carry
                // over.
                results.AddRange(cache.Data);
                
                // Runs after the child's own components are collected, so an excluded child still
                // contributes itself; the root is never passed to it.
                if (excludeSubtreePredicate != null && !isRoot && excludeSubtreePredicate(t))
                    return;

                // No per-transform filter applies here, so every active child is descended unless
                // excluded above.
                int childCount = t.childCount;
                for (int i = 0; i < childCount; i++)
                    CollectOnly(t.GetChild(i), false);
            }
        }
        
        /// <inheritdoc cref="GetComponentsInChildrenOnly{T}(UnityEngine.Component,System.Collections.Generic.List{T},bool,System.Func{UnityEngine.Transform,bool})"/>
        public static List<T> GetComponentsInChildrenOnly<T>(
            this Component root,
            bool includeInactive = false,
            Func<Transform, bool> excludeSubtreePredicate = null)
        {
            // Allocates a new list on every call; the list overload avoids that.
            List<T> result = new List<T>();
            root.GetComponentsInChildrenOnly(result, includeInactive, excludeSubtreePredicate);
            return result;
        }
        
        /// <summary>
        /// Returns the first component of type <typeparamref name="T"/> found on this component's parent or one of its
        /// ancestors, or the default value for the type if no such component exists.
        /// Uses <see cref="Transform.parent"/>, not the parent link of <paramref name="component"/> itself.
        /// </summary>
        /// <typeparam name="T">Component type to search for.</typeparam>
        /// <param name="component">Component whose <see cref="Component.transform"/> anchors the search (parent is included in the ancestor chain).</param>
        /// <param name="includeInactive">When <see langword="false"/>, inactive ancestors are ignored.</param>
        /// <returns>The first matching component found in the ancestor chain, or default if none is found.</returns>
        public static T GetComponentInParentOnly<T>(this Component component, bool includeInactive = false)
        {
            // Starting at the parent excludes this object's own components, since
            // GetComponentInParent also checks the object it is called on.
            Transform parent = component.transform.parent;
            // An object with no parent has no ancestors, so the result is default.
            if (parent == null)
                return default;
            
            return parent.GetComponentInParent<T>(includeInactive);
        }

        /// <summary>
        /// Attempts to get a reference to a component of type <typeparamref name="T"/> on this object's ancestors, depth-first.
        /// </summary>
        /// <param name="component">The component whose <see cref="Component.transform"/> anchors the search.</param>
        /// <param name="componentFound">Returns the first matching component, or null if none exists.</param>
        /// <param name="includeInactive">Whether inactive objects are selected or not.</param>
        /// <typeparam name="T">The component type to search for.</typeparam>
        public static bool TryGetComponentInParent<T>(this Component component, out T componentFound, bool includeInactive = false)
        {
            // Unlike GetComponentInParentOnly, this includes the component's own GameObject.
            componentFound = component.GetComponentInParent<T>(includeInactive);

            return componentFound != null;
        }

        /// <summary>
        /// Attempts to get a reference to a component of a given type on this object's ancestors, depth-first.
        /// </summary>
        /// <param name="component">The component whose <see cref="Component.transform"/> anchors the search.</param>
        /// <param name="componentType">The desired component type.</param>
        /// <param name="componentFound">Returns the first matching component, or null if none exists.</param>
        /// <param name="includeInactive">Whether inactive objects are selected or not.</param>
        public static bool TryGetComponentInParent(
            this Component component,
            Type componentType,
            out Component componentFound,
            bool includeInactive = false)
        {
            // Same as the generic overload, but the type is chosen at runtime.
            componentFound = component.GetComponentInParent(componentType, includeInactive);

            return componentFound != null;
        }

        /// <summary>
        /// Finds and returns a list of components of the desired type on parents, depth-first.
        /// </summary>
        /// <typeparam name="T">The component type to find.</typeparam>
        /// <param name="component">The component whose <see cref="Component.transform"/> anchors the search.</param>
        /// <param name="componentsFound">The components that were found.</param>
        /// <param name="includeInactive">Whether inactive objects should also be found or not.</param>
        /// <returns>True if one or more components were found.</returns>
        public static bool TryGetComponentsInParent<T>(
            this Component component,
            List<T> componentsFound,
            bool includeInactive = false)
        {
            // Returns true only if the list holds at least one entry after the call.
            component.GetComponentsInParent(includeInactive, componentsFound);

            return componentsFound.IsNotNullOrEmpty();
        }

        /// <summary>
        /// Attempts to get a reference to a component of the desired type on this object or one of its children.
        /// Finds the first item based on a depth-first search.
        /// </summary>
        /// <typeparam name="T">The desired component type.</typeparam>
        /// <param name="component">The component whose hierarchy to search (searches this component and all descendants).</param>
        /// <param name="componentFound">Returns the component if one exists, or null if not.</param>
        /// <param name="includeInactive">Whether inactive objects are selected or not.</param>
        public static bool TryGetComponentInChildren<T>(
            this Component component,
            out T componentFound,
            bool includeInactive = false)
        {
            // GetComponentInChildren checks this object first, then its descendants.
            componentFound = component.GetComponentInChildren<T>(includeInactive);

            return componentFound != null;
        }
        
        /// <summary>
        /// Attempts to get a reference to a component of a given type on this object or one of its children, depth-first.
        /// </summary>
        /// <param name="component">The component whose hierarchy to search (searches this component and all descendants).</param>
        /// <param name="componentType">The desired component type.</param>
        /// <param name="componentFound">Returns the first matching component, or null if none exists.</param>
        /// <param name="includeInactive">Whether inactive objects are selected or not.</param>
        public static bool TryGetComponentInChildren(
            this Component component,
            Type componentType,
            out Component componentFound,
            bool includeInactive = false)
        {
            componentFound = component.GetComponentInChildren(componentType, includeInactive);

            return componentFound != null;
        }

        /// <summary>
        /// Finds all components of the desired type on this object and its children, depth-first.
        /// </summary>
        /// <typeparam name="T">The component type to find.</typeparam>
        /// <param name="component">The component whose hierarchy to search (searches this component and all descendants).</param>
        /// <param name="componentsFound">The components that were found.</param>
        /// <param name="includeInactive">Whether inactive objects should also be found or not.</param>
        /// <returns>True if one or more components were found.</returns>
        public static bool TryGetComponentsInChildren<T>(
            this Component component,
            List<T> componentsFound,
            bool includeInactive = false)
        {
            // Includes components on this object itself, not just on descendants.
            component.GetComponentsInChildren(includeInactive, componentsFound);

            return componentsFound.IsNotNullOrEmpty();
        }

        #endregion Find all components within hierarchy - ignoring the method caller

        #region GameObject

        /// <inheritdoc cref="GetComponentInParentOnly{T}(UnityEngine.Component,bool)"/>
        public static T GetComponentInParentOnly<T>(this GameObject root, bool includeInactive = false)
        {
            // Mirrors the Component overload, so the GameObject's own components are excluded.
            if (root.transform.parent == null)
                return default;
            
            return root.transform.parent.GetComponentInParent<T>(includeInactive);
        }
        /// <inheritdoc cref="TryGetComponentInParent{T}(UnityEngine.Component,out T,bool)"/>
        public static bool TryGetComponentInParent<T>(this GameObject root, out T componentFound, bool includeInactive = false)
        {
            componentFound = root.GetComponentInParent<T>(includeInactive);
            
            return componentFound != null;
        } 

        /// <inheritdoc cref="TryGetComponentInParent{T}(UnityEngine.Component,System.Type,out UnityEngine.Component,bool)"/>
        public static bool TryGetComponentInParent(this GameObject root, Type componentType, out Component componentFound, bool includeInactive = false)
        {
            componentFound = root.GetComponentInParent(componentType, includeInactive);

            return componentFound != null;
        }

        /// <inheritdoc cref="TryGetComponentsInParent{T}(UnityEngine.Component,System.Collections.Generic.List{T},bool)"/>
        public static bool TryGetComponentsInParent<T>(this GameObject root, List<T> componentsFound, bool includeInactive = false)
        {
            root.GetComponentsInParent(includeInactive, componentsFound);

            return componentsFound.IsNotNullOrEmpty();
        }

        /// <inheritdoc cref="TryGetComponentInChildren{T}(UnityEngine.Component,out T,bool)"/>
        public static bool TryGetComponentInChildren<T>(this GameObject root, out T componentFound, bool includeInactive = false)
        {
            componentFound = root.GetComponentInChildren<T>(includeInactive);

            return componentFound != null;
        }

        /// <inheritdoc cref="TryGetComponentInChildren{T}(UnityEngine.Component,System.Type,out UnityEngine.Component,bool)"/>
        public static bool TryGetComponentInChildren(this GameObject root, Type componentType, out Component componentFound, bool includeInactive = false)
        {
            componentFound = root.GetComponentInChildren(componentType, includeInactive);

            return componentFound != null;
        }

        /// <inheritdoc cref="TryGetComponentsInChildren{T}(UnityEngine.Component,System.Collections.Generic.List{T},bool)"/>
        public static bool TryGetComponentsInChildren<T>(this GameObject root, List<T> componentsFound, bool includeInactive = false)
        {
            root.GetComponentsInChildren(includeInactive, componentsFound);

            return componentsFound.IsNotNullOrEmpty();
        }

        #endregion GameObject

        /// <summary>
        /// Searches all loaded objects, not the receiver's hierarchy; when there are several
        /// matches, which one is returned is not specified.
        /// </summary>
        public static bool TryFindAnyObjectByType<T>(this UnityEngine.Object obj, out T objectFound, FindObjectsInactive findObjectsInactive = FindObjectsInactive.Exclude) where T : UnityEngine.Object
        {
            objectFound = UnityEngine.Object.FindAnyObjectByType<T>(findObjectsInactive);
            return objectFound != null;
        }
        
        public static bool TryFindSpecificObjectByType<T>(this UnityEngine.Object obj, out T objectFound, Func<T, bool> predicate, FindObjectsInactive findObjectsInactive = FindObjectsInactive.Exclude) where T : UnityEngine.Object
        {
            // Stays null whenever false is returned.
            objectFound = null;
            // When no objects of this type exist, the predicate is never called.
            if (TryFindObjectsByType(obj, out T[] componentsFound, findObjectsInactive) == false)
                return false;

            // The first object that passes the predicate, in array order, wins.
            foreach (T component in componentsFound)
            {
                if (predicate(component) == false)
                    continue;
                
                objectFound = component;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Attempts find all objects of type
        /// </summary>
        /// <param name="obj">The unity object to operate on.</param>
        /// <param name="componentFound">Out. The array of objects that were found, or null.</param>
        /// <param name="findObjectsInactive">Whether to also find objects that are inactive or not.</param>
        /// <typeparam name="T">The type of a unity object to find.</typeparam>
        /// <returns>True if an object of type <typeparamref name="T"/> was found, otherwise false.</returns>
        public static bool TryFindObjectsByType<T>(this UnityEngine.Object obj, out T[] componentFound, FindObjectsInactive findObjectsInactive = FindObjectsInactive.Exclude) where T : UnityEngine.Object
        {
            componentFound = UnityEngine.Object.FindObjectsByType<T>(findObjectsInactive);
            
            // When nothing is found, the array is empty and the method returns false.
            return componentFound.IsNotNullOrEmpty();
        }

        /// <summary>
        /// Attempts to find a child transform by name.
        /// </summary>
        /// <param name="transform">The transform to search in.</param>
        /// <param name="name">The name of the transform to find.</param>
        /// <param name="foundTransform">The transform that was found, or Null.</param>
        /// <returns>True if a transform was found, or false.</returns>
        public static bool TryFind(this Transform transform, string name, out Transform foundTransform)
        {
            // Transform.Find checks direct children or follows a slash-separated path; it does not
            // search deeper by name alone.
            foundTransform = transform.Find(name);
            return foundTransform != null;
        }
    }
}
