/*
 * Estimates the most of each item type the current world could yield, from deduplicated lists of
 * base sources and transformer sources. GetMaxIngredients first builds a float pool from the base
 * sources plus one unit per active item. It then groups transformers into strongly connected
 * components of a producer-to-consumer graph with Tarjan's algorithm and processes the components
 * from upstream to downstream. A lone transformer is applied once, while a cyclic group is
 * iterated jointly with shared inputs scaled down. The pool is finally rounded up to whole counts.
 * The Tarjan fields are scratch state reset on each search, so calls must not overlap.
 */
using System.Collections.Generic;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.Inventory;
using UnityEngine;

 namespace Bralezo.Scripts
{
public class IngredientSourceRegistry
{
    private readonly List<IIngredientSource> _baseIngredientSources = new();
    /// <summary>
    /// These transformers are the nodes of the graph searched in FindStronglyConnectedComponents,
    /// and their order sets where each search starts.
    /// </summary>
    private readonly List<IConditionalIngredientSource> _transformerSources = new();

    public IReadOnlyList<IIngredientSource> ActiveIngredientSources => _baseIngredientSources;

    public void SourceAdded(IIngredientSource source)
    {
        // The Contains check makes repeated registration harmless, so Remove only ever has one
        // entry to drop.
        if (!_baseIngredientSources.Contains(source))
            _baseIngredientSources.Add(source);
    }

    public void SourceRemoved(IIngredientSource source)
    {
        _baseIngredientSources.Remove(source);
    }

    public void TransformerAdded(IConditionalIngredientSource transformer)
    {
        if (!_transformerSources.Contains(transformer))
            _transformerSources.Add(transformer);
    }

    public void TransformerRemoved(IConditionalIngredientSource transformer)
    {
        _transformerSources.Remove(transformer);
    }

    /// <summary>
    /// conversionRate is the fraction of the input-limited maximum that each transformer is assumed
    /// to perform, capped at 0.99 in CalculateDesiredActivations.
    /// </summary>
    public Dictionary<ItemData, int> GetMaxIngredients(float conversionRate = 0.5f)
    {
        var pool = BuildStartingPool();
        var sccs = FindStronglyConnectedComponents();
        // Tarjan emits components with consumers before their producers, so reversing the list
        // lets every transformer see its upstream outputs already added to the pool.
        sccs.Reverse();

        var totalActivationsByTransformer = new Dictionary<IConditionalIngredientSource, float>();

        foreach (var scc in sccs)
        {
            if (scc.Count == 1)
            {
                SimulateSingleTransformer(scc[0], pool, totalActivationsByTransformer, conversionRate);
            }
            else
            {
                SimulateCycleGroup(scc, pool, totalActivationsByTransformer, conversionRate);
            }
        }

        return ConvertPoolToItemAmounts(pool);
    }

    private Dictionary<ItemData, float> BuildStartingPool()
    {
        var pool = new Dictionary<ItemData, float>();

        foreach (var source in _baseIngredientSources)
        {
            var providableIngredients = source.GetProvidableIngredients();
            foreach (var ingredient in providableIngredients)
            {
                if (ingredient.ItemData == null) continue;
                // Amounts from several sources providing the same item type are summed.
                pool[ingredient.ItemData] = GetOrDefault(pool, ingredient.ItemData) + ingredient.Amount;
            }
        }

        foreach (var item in GameManager.Items.ActiveItems)
        {
            if (item.Data == null) continue;
            // Every item already in the world adds one unit of its type.
            pool[item.Data] = GetOrDefault(pool, item.Data) + 1f;
        }

        return pool;
    }

    private void SimulateSingleTransformer(
        IConditionalIngredientSource transformer,
        Dictionary<ItemData, float> pool,
        Dictionary<IConditionalIngredientSource, float> totalActivationsByTransformer,
        float conversionRate)
    {
        float desiredActivations = CalculateDesiredActivations(transformer, pool, totalActivationsByTransformer, conversionRate);
        if (desiredActivations <= 0) return;

        ApplyTransformation(transformer, desiredActivations, pool, totalActivationsByTransformer);
    }

    private void SimulateCycleGroup(
        List<IConditionalIngredientSource> cycleGroup,
        Dictionary<ItemData, float> pool,
        Dictionary<IConditionalIngredientSource, float> totalActivationsByTransformer,
        float conversionRate)
    {
        // The group runs at most ten passes. Each pass can feed outputs into the inputs of other
        // members, and the loop stops early once no member reaches 0.001 activations.
        const int CycleSimulationIterations = 10;

        for (int iteration = 0; iteration < CycleSimulationIterations; iteration++)
        {
            var desiredByMember = new Dictionary<IConditionalIngredientSource, float>();

            foreach (var member in cycleGroup)
            {
                desiredByMember[member] = CalculateDesiredActivations(member, pool, totalActivationsByTransformer, conversionRate);
            }

            // Sums each input type's demand across all members, so that members sharing an input
            // can be scaled against the combined demand.
            var requiredItemTotals = new Dictionary<ItemData, float>();
            foreach (var member in cycleGroup)
            {
                if (member.RequiredInputs == null) continue;
                foreach (var requiredInput in member.RequiredInputs)
                {
                    if (requiredInput.ItemData == null) continue;

                    // Only the first listed type of a requirement (ItemData) counts here, unlike
                    // the multi-type matching in IsValidInput.
                    float requiredAmount = desiredByMember[member] * requiredInput.Amount;
                    requiredItemTotals[requiredInput.ItemData] = GetOrDefault(requiredItemTotals, requiredInput.ItemData) + requiredAmount;
                }
            }

            var scaleFactors = new Dictionary<IConditionalIngredientSource, float>();
            foreach (var member in cycleGroup)
            {
                // Example: the pool holds 4 arms, member A wants 3 arms and member B wants 5. The
                // required total of 8 exceeds 4, so both get a factor of 0.5, and each member
                // keeps the smallest factor across its inputs.
                float scaleFactor = 1f;

                if (member.RequiredInputs != null)
                {
                    foreach (var requiredInput in member.RequiredInputs)
                    {
                        if (requiredInput.ItemData == null) continue;

                        float available = GetOrDefault(pool, requiredInput.ItemData);
                        float required = GetOrDefault(requiredItemTotals, requiredInput.ItemData);

                        if (required > 0 && required > available)
                        {
                            scaleFactor = Mathf.Min(scaleFactor, available / required);
                        }
                    }
                }

                scaleFactors[member] = scaleFactor;
            }

            bool madeProgress = false;
            foreach (var member in cycleGroup)
            {
                float finalActivations = desiredByMember[member] * scaleFactors[member];
                // The 0.001 threshold drops negligible activations and decides whether the pass
                // counts as progress.
                if (finalActivations >= 0.001f)
                {
                    ApplyTransformation(member, finalActivations, pool, totalActivationsByTransformer);
                    madeProgress = true;
                }
            }

            if (!madeProgress) break;
        }
    }

    /// <summary>
    /// Takes the limit set by the inputs as the minimum of available divided by needed over the
    /// valid requirements, multiplies it by the capped rate, then clamps it to the remaining
    /// MaxActivations. Example: with arm:6 and leg:2 in the pool and a need of arm:2 and leg:1, the
    /// limit is min(3, 2) = 2, which at rate 0.5 gives 1 activation.
    /// </summary>
    private float CalculateDesiredActivations(
        IConditionalIngredientSource transformer,
        Dictionary<ItemData, float> pool,
        Dictionary<IConditionalIngredientSource, float> totalActivationsByTransformer,
        float conversionRate)
    {
        if (transformer.RequiredInputs == null || transformer.RequiredInputs.Count == 0)
            return 0f;

        bool hasValidRequirements = false;
        float maxFromInputs = float.PositiveInfinity;

        foreach (var requiredInput in transformer.RequiredInputs)
        {
            if (requiredInput.ItemData == null || requiredInput.Amount <= 0)
                continue;

            hasValidRequirements = true;
            float available = GetOrDefault(pool, requiredInput.ItemData);
            maxFromInputs = Mathf.Min(maxFromInputs, available / requiredInput.Amount);
        }

        if (!hasValidRequirements || maxFromInputs <= 0f)
            return 0f;

        // Keeping the rate below 1 means one step never consumes all of its limiting input.
        float cappedConversionRate = Mathf.Min(conversionRate, 0.99f);
        float desiredActivations = maxFromInputs * cappedConversionRate;

        if (transformer.MaxActivations > 0)
        {
            // Activations recorded in earlier passes of a cycle group count against the cap, so
            // repeated passes never exceed MaxActivations in total.
            float consumed = GetOrDefault(totalActivationsByTransformer, transformer);
            float remainingCapacity = (float)transformer.MaxActivations - consumed;
            desiredActivations = Mathf.Min(desiredActivations, Mathf.Max(0f, remainingCapacity));
        }

        return desiredActivations;
    }

    private void ApplyTransformation(
        IConditionalIngredientSource transformer,
        float activations,
        Dictionary<ItemData, float> pool,
        Dictionary<IConditionalIngredientSource, float> totalActivationsByTransformer)
    {
        if (transformer.RequiredInputs != null)
        {
            foreach (var requiredInput in transformer.RequiredInputs)
            {
                if (requiredInput.ItemData == null) continue;

                float current = GetOrDefault(pool, requiredInput.ItemData);
                // The clamp keeps every pool entry non-negative.
                pool[requiredInput.ItemData] = Mathf.Max(0f, current - activations * requiredInput.Amount);
            }
        }

        if (transformer.ProducedItemType != null)
        {
            // Example: 1.5 activations at 3 per activation add 4.5 units of the product.
            pool[transformer.ProducedItemType] = GetOrDefault(pool, transformer.ProducedItemType) + activations * transformer.AmountProducedPerActivation;
        }

        totalActivationsByTransformer[transformer] = GetOrDefault(totalActivationsByTransformer, transformer) + activations;
    }

    private Dictionary<ItemData, int> ConvertPoolToItemAmounts(Dictionary<ItemData, float> pool)
    {
        var result = new Dictionary<ItemData, int>();
        foreach (var entry in pool)
        {
            // Fractions round up, so 0.2 of an item reports as 1, and entries at zero or below are
            // left out.
            int roundedUp = Mathf.CeilToInt(entry.Value);
            if (roundedUp > 0)
                result[entry.Key] = roundedUp;
        }
        return result;
    }

    /// <summary>
    /// Scratch state for one Tarjan run; FindStronglyConnectedComponents reinitialises it every
    /// time.
    /// </summary>
    private int _tarjanVisitIndex;
    private Dictionary<IConditionalIngredientSource, int> _discoveryIndex;
    private Dictionary<IConditionalIngredientSource, int> _lowLink;
    private Stack<IConditionalIngredientSource> _tarjanStack;
    private HashSet<IConditionalIngredientSource> _onTarjanStack;
    private List<List<IConditionalIngredientSource>> _foundSCCs;

    private List<List<IConditionalIngredientSource>> FindStronglyConnectedComponents()
    {
        _tarjanVisitIndex = 0;
        _discoveryIndex = new Dictionary<IConditionalIngredientSource, int>();
        _lowLink = new Dictionary<IConditionalIngredientSource, int>();
        _tarjanStack = new Stack<IConditionalIngredientSource>();
        _onTarjanStack = new HashSet<IConditionalIngredientSource>();
        _foundSCCs = new List<List<IConditionalIngredientSource>>();

        foreach (var transformer in _transformerSources)
        {
            if (!_discoveryIndex.ContainsKey(transformer))
                TarjanVisit(transformer);
        }

        return _foundSCCs;
    }

    private void TarjanVisit(IConditionalIngredientSource current)
    {
        // Discovery index and low-link start equal, and they stay equal only if no edge leads back
        // to a node still on the stack.
        _discoveryIndex[current] = _lowLink[current] = _tarjanVisitIndex++;
        _tarjanStack.Push(current);
        _onTarjanStack.Add(current);

        foreach (var downstream in GetDownstreamTransformers(current))
        {
            if (!_discoveryIndex.ContainsKey(downstream))
            {
                TarjanVisit(downstream);
                // A child's low-link propagates up, so the whole cycle collapses onto its
                // earliest-discovered node.
                _lowLink[current] = Mathf.Min(_lowLink[current], _lowLink[downstream]);
            }
            else if (_onTarjanStack.Contains(downstream))
            {
                // An edge to a node still on the stack closes a cycle, and that node's discovery
                // index bounds the low-link.
                _lowLink[current] = Mathf.Min(_lowLink[current], _discoveryIndex[downstream]);
            }
        }

        // The current node is the root of its component, so everything pushed above it, and the
        // node itself, is popped as one group.
        if (_lowLink[current] == _discoveryIndex[current])
        {
            var component = new List<IConditionalIngredientSource>();
            IConditionalIngredientSource member;
            do
            {
                member = _tarjanStack.Pop();
                _onTarjanStack.Remove(member);
                component.Add(member);
            } while (member != current);
            _foundSCCs.Add(component);
        }
    }

    /// <summary>
    /// Adds an edge from a transformer to every other transformer with a requirement whose first
    /// type equals its product. A transformer with no product has no edges, and self-edges are
    /// excluded.
    /// </summary>
    private IEnumerable<IConditionalIngredientSource> GetDownstreamTransformers(IConditionalIngredientSource source)
    {
        if (source.ProducedItemType == null) yield break;

        foreach (var other in _transformerSources)
        {
            if (other == source) continue;
            if (other.RequiredInputs == null) continue;

            foreach (var requiredInput in other.RequiredInputs)
            {
                if (requiredInput.ItemData == source.ProducedItemType)
                {
                    yield return other;
                    // The break stops one consumer from being yielded once per matching
                    // requirement.
                    break;
                }
            }
        }
    }

    private static float GetOrDefault(Dictionary<ItemData, float> dict, ItemData key)
    {
        return dict.TryGetValue(key, out float value) ? value : 0f;
    }

    private static float GetOrDefault(Dictionary<IConditionalIngredientSource, float> dict, IConditionalIngredientSource key)
    {
        return dict.TryGetValue(key, out float value) ? value : 0f;
    }
}
}
