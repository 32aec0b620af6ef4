/*
 * Base for rewards attached to an objective. On Awake it subscribes OnComplete to the sibling
 * BaseObjective's completion event; subclasses override OnComplete and set the display values
 * through the protected setters.
 */
using UnityEngine;

namespace TerraScape.Objectives
{
    public abstract class ObjectiveReward : MonoBehaviour
    {
        public string GetRewardDisplayString { get; protected set; }
        public string GetAmount { get; protected set; }
        public Sprite GetSprite { get; protected set; }
        public string GetTooltip { get; protected set; }
        public bool IsPositive { get; protected set; }

        private void Awake()
        {
            GetComponent<BaseObjective>().onComplete += OnComplete;
        }

        protected virtual void OnComplete()
        {
        }
    }
}
