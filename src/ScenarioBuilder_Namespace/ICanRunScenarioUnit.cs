/*
 * Declares a contract for starting a scenario unit by name, with a boolean flag.
 */
using UnityEngine;

namespace ScenarioBuilder_Namespace {
    public interface ICanRunScenarioUnit {
        void RunScenarioUnit(string unitName, bool runNextImmediately);    
    }
}
