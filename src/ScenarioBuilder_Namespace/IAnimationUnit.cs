/*
 * Declares a contract for units that expose a Spine skeleton animation and a setup call.
 */
using UnityEngine;

namespace ScenarioBuilder_Namespace {
    public interface IAnimationUnit {
        Spine.Unity.SkeletonAnimation getSkeleton { get; }

        void SetupAnimation();
    }   
}
