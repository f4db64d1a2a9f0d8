/*
 * Declares a contract for running logic that is handed a callback taking a string.
 */
using UnityEngine;

namespace ScenarioBuilder_Namespace {
    public interface ILogicUnit {
        void RunLogic(System.Action<string> listener);
        
    }
}
