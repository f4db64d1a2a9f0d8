/*
 * Runs a sequence of configurable steps (animations, clicks, Unity events, transforms, external
 * logic) as a chain. Init copies each holder's selected unit into a compiled list. RunScenario
 * then links every unit's completion callback to the next unit in order, to a unit named in
 * nextUnitRunType, or to nothing for "NONE"; it passes the builder to each unit's Init and starts
 * the first unit. Units jump elsewhere through the name lookup of ICanRunScenarioUnit, and
 * BaseScenarioUnit guards completion so that each run fires its callback at most once.
 */
using UnityEngine;
using Spine.Unity;
using System;
using System.Collections.Generic;

namespace ScenarioBuilder_Namespace
{
    public class ScenarioBuilder : MonoBehaviour, ICanRunScenarioUnit, IContainStringValuesList
    {
        /// <summary>
        /// Callback for the last unit in list order; RunScenario stores it before wiring the units.
        /// </summary>
        System.Action onScenarioComplete;
        public List<ScenarioUnitHolder> unitsSequence;
        /// <summary>
        /// Filled by Init from unitsSequence in the same order. It stays unset until Init runs, so
        /// RunScenario, SetupAnimations and name lookups depend on Init having been called.
        /// </summary>
        List<BaseScenarioUnit> compiledUnitsList;
        /// <summary>
        /// A unit whose nextUnitRunType equals this value gets no completion listener from
        /// RunScenario, so the chain stops after it.
        /// </summary>
        const string STOP_UNIT_KEYWORD = "NONE";

        /// <summary>
        /// Selects which of the holder's unit fields getCurrent returns.
        /// </summary>
        public enum EScenarioUnitType
        {
            ANIMATION,
            ANIMATIONS_QUEUE,
            ANIMATION_EVENT,
            ANIMATION_COMPLETE,
            CLICKABLE_OBJECT,
            UNITY_ACTION,
            LISTENER_TO_EVENT,
            MULTIPLE_UNITS_LAUNCHER,
            EXTERNAL_LOGIC,
            TRANSFORM_UNIT
        }

        /// <summary>
        /// A unit that holds its own nested sequence. Compile must run before RunScenario. The
        /// wiring follows the builder's RunScenario, except that no unit's Init is called and every
        /// non-empty nextUnitRunType is resolved by name.
        /// </summary>
        [Serializable]
        public class ScenarioBuilderUnit : BaseScenarioUnit
        {
            public List<ScenarioUnitHolder> unitsSequence;
            List<BaseScenarioUnit> compiledUnitsList;

            /// <summary>
            /// Copies each holder's selected unit in order, so indices match unitsSequence.
            /// </summary>
            public void Compile()
            {
                compiledUnitsList = new List<BaseScenarioUnit>(unitsSequence.Count);
                for (int i = 0; i < unitsSequence.Count; i++)
                { 
                    compiledUnitsList.Add(unitsSequence[i].getCurrent);                
                }
            }

            public void RunScenario(Action onComplete = null)
            {
                this.onCompleteCallback = onComplete;

                for (int i = 0; i < compiledUnitsList.Count; i++)
                {
                    BaseScenarioUnit currentUnit = compiledUnitsList[i];

                    if (string.IsNullOrEmpty(currentUnit.nextUnitRunType))
                    {
                        int nextUnitIndex = i + 1;
                        // The last unit completes into onComplete; every other unit starts the
                        // next index and passes its own completeNextImmediately, so that next unit
                        // reports completion right after starting. nextUnitIndex and currentUnit
                        // are declared inside the loop, so each lambda keeps its own values.
                        currentUnit.SetOnCompleteListener(nextUnitIndex == compiledUnitsList.Count ? onCompleteCallback : () => compiledUnitsList[nextUnitIndex].RunUnit(currentUnit.completeNextImmediately));
                    }
                    else
                    {
                        // Resolved once during wiring; the name must match a compiled unit's name.
                        BaseScenarioUnit nextUnit = GetScenarioUnitByName(currentUnit.nextUnitRunType);
                        currentUnit.SetOnCompleteListener(()=> nextUnit.RunUnit(currentUnit.completeNextImmediately));
                    }
                }

                // Starts through the holder, which returns the same object Compile stored at index
                // 0 as long as the holder's type has not changed since.
                unitsSequence[0].getCurrent.RunUnit();
            }

            /// <summary>
            /// Names of the nested holders in order, or an empty array when none are set.
            /// </summary>
            public string[] getEnumValues
            {
                get 
                {
                    if (unitsSequence == null)
                        return new string[0];

                    string[] result = new string[unitsSequence.Count];
                    for (int i = 0; i < result.Length; i++)
                    {
                        result[i] = unitsSequence[i].name;
                    }
                    return result;
                }
            }

            /// <summary>
            /// Linear search that returns the first unit with an equal name, or null if none
            /// matches; duplicate names resolve to the earliest unit.
            /// </summary>
            public BaseScenarioUnit GetScenarioUnitByName(string name)
            {
                foreach (var item in compiledUnitsList)
                {
                    if (item.name == name)
                        return item;
                }

                return null;
            }
        }

        #region ICanRunScenarioUnit implementation

        public string[] getEnumValues
        {
            get 
            {
                // The builder itself offers no values list and returns null.
                return null;
            }
        }

        /// <summary>
        /// Same first-match search over the builder's compiled list; returns null when no unit has
        /// that name.
        /// </summary>
        public BaseScenarioUnit GetScenarioUnitByName(string name)
        {
            foreach (var item in compiledUnitsList)
            {
                if (item.name == name)
                    return item;
            }

            return null;
        }

        /// <summary>
        /// Jump entry used by RunMultipleUnitsUnit and ExternalLogicUnit. The name must exist, and
        /// runNextImmediately makes that unit report completion right after it starts.
        /// </summary>
        public void RunScenarioUnit(string unitName, bool runNextImmediately)
        {
            GetScenarioUnitByName(unitName).RunUnit(runNextImmediately);
        }
        #endregion

        /// <summary>
        /// Must run before RunScenario or SetupAnimations. It caches the GameObject and builds the
        /// compiled list from each holder's currently selected unit.
        /// </summary>
        public void Init()
        {
            gameObjCached = gameObject;
            compiledUnitsList = new List<BaseScenarioUnit>(unitsSequence.Count);
            for (int i = 0; i < unitsSequence.Count; i++)
            {
                compiledUnitsList.Add(unitsSequence[i].getCurrent);
            }
        }

        public GameObject gameObjCached
        {
            get;
            protected set;
        }

        public bool autoStart;
        /// <summary>
        /// With autoStart set, Init and RunScenario run together on Start and completion only logs
        /// a message; otherwise a caller must call both.
        /// </summary>
        void Start()
        {
            if (autoStart)
            {
                Init();
                RunScenario(()=>
                {
                    Debug.Log("Complete");
                });
            }
        }

        /// <summary>
        /// Poses each skeleton at the start of its animation before play. Only the first animation
        /// unit per skeleton is set up, so with two AnimationUnits on one skeleton only the earlier
        /// one's animation is posed. Units that do not implement IAnimationUnit are skipped.
        /// </summary>
        public void SetupAnimations()
        {
            List<SkeletonAnimation> skeletons = new List<SkeletonAnimation>();

            for (int i = 0; i < compiledUnitsList.Count; i++)
            {                
                if (compiledUnitsList[i] is IAnimationUnit)
                {
                    IAnimationUnit animUnit = (IAnimationUnit)compiledUnitsList[i];
                    if (!skeletons.Contains(animUnit.getSkeleton))
                    {
                        skeletons.Add(animUnit.getSkeleton);
                        animUnit.SetupAnimation();
                    }
                }
            }
        }

        /// <summary>
        /// Init runs after the listeners are wired, because ExternalLogicUnit clears its callback
        /// in Init.
        /// </summary>
        public void RunScenario(System.Action onComplete = null)
        {
            onScenarioComplete = onComplete;

            for (int i = 0; i < compiledUnitsList.Count; i++)
            {
                BaseScenarioUnit currentUnit = compiledUnitsList[i];

                if (string.IsNullOrEmpty(currentUnit.nextUnitRunType))
                {
                    int nextUnitIndex = i + 1;
                    // The last unit in list order completes the scenario, and every other unit
                    // starts the next index. Each lambda captures its own nextUnitIndex and
                    // currentUnit. A "NONE" unit falls through both branches and gets no listener.
                    currentUnit.SetOnCompleteListener(nextUnitIndex == compiledUnitsList.Count ? onScenarioComplete : () => compiledUnitsList[nextUnitIndex].RunUnit(currentUnit.completeNextImmediately));
                }
                else if (!currentUnit.nextUnitRunType.Equals(STOP_UNIT_KEYWORD))
                {
                    // Looked up once here; the name must match a compiled unit.
                    BaseScenarioUnit nextUnit = GetScenarioUnitByName(currentUnit.nextUnitRunType);
                    currentUnit.SetOnCompleteListener(()=> nextUnit.RunUnit(currentUnit.completeNextImmediately));
                }

                // Called for every unit, including "NONE" ones, after that unit's listener is set.
                currentUnit.Init(this);
            }

            // The list needs at least one unit; the first one starts without runNextImmediately.
            compiledUnitsList[0].RunUnit();
        }

        /// <summary>
        /// Serialized holder with a field for each unit kind. Only the field chosen by
        /// scenarioUnitType is used when compiling, and name is the value getEnumValues lists.
        /// </summary>
        [Serializable]
        public class ScenarioUnitHolder
        {
            public EScenarioUnitType scenarioUnitType;

            public string name;

            public AnimationUnit animationUnit;
            public AnimationsQueueUnit animationQueueUnit;
            public AnimationEventUnit animationEventUnit;
            public AnimationCompleteUnit animationCompleteUnit;
            public UnityActionScnearionUnit unityActionUnit;
            public ClickableObjectUnit clickableObjectUnit;
            public ListenerToEventUnit listenerToEventUnit;
            public RunMultipleUnitsUnit runMultipleUnitsUnit;
            public ExternalLogicUnit externalLogicUnit;
            public TransformUnit transformUnit;

            public BaseScenarioUnit getCurrent
            {
                get
                {
                    switch (scenarioUnitType)
                    {
                        case EScenarioUnitType.ANIMATION:
                            return animationUnit;
                        case EScenarioUnitType.ANIMATIONS_QUEUE:
                            return animationQueueUnit;
                        case EScenarioUnitType.ANIMATION_COMPLETE:
                            return animationCompleteUnit;
                        case EScenarioUnitType.ANIMATION_EVENT:
                            return animationEventUnit;
                        case EScenarioUnitType.CLICKABLE_OBJECT:
                            return clickableObjectUnit;
                        case EScenarioUnitType.UNITY_ACTION:
                            return unityActionUnit;
                        case EScenarioUnitType.LISTENER_TO_EVENT:
                            return listenerToEventUnit;
                        case EScenarioUnitType.MULTIPLE_UNITS_LAUNCHER:
                            return runMultipleUnitsUnit;
                        case EScenarioUnitType.EXTERNAL_LOGIC:
                            return externalLogicUnit;
                        case EScenarioUnitType.TRANSFORM_UNIT:
                            return transformUnit;
                    }
                    // Fallback for any value the switch does not list.
                    return animationUnit;
                }
            }

            /// <summary>
            /// MemberwiseClone copies field values only, so the copy and the original share the
            /// same unit objects.
            /// </summary>
            public ScenarioUnitHolder ShallowCopy()
            {
                return (ScenarioUnitHolder)this.MemberwiseClone();
            }
        }
    }

    [Serializable]
    public class AnimationDataHolder
    {
        [SceneSkeleton(childOfThisObject=true)]
        public SkeletonAnimation skeleton;

        [SpineAnimation("", "", "animationStartsWith", null, containsStringVar = "animationContains", dataField = "skeleton")]
        public string animation;
    }

    /// <summary>
    /// Adds a track, a loop flag, a start delay and a show-while-playing option to an animation,
    /// and either plays or poses it.
    /// </summary>
    [Serializable]
    public class RunAnimationHolder : AnimationDataHolder
    {
        public int trackID;
        public bool looped;
        public float delay;

        [Tooltip("( With this option on animation can't be looped ) Object will be activated on animation start and will be disabled when animation ends")]
        public bool toogleObjectOnAnimationPlay;

        /// <summary>
        /// With a positive delay the animation starts from a TimersManager timer; a zero or
        /// negative delay plays it at once.
        /// </summary>
        public void PlayAnimation()
        {
            if (delay > 0f)
            {
                TimersManager.AddTimer(delay, RunAnimation);
            }
            else
            {
                RunAnimation();
            }
        }

        void RunAnimation()
        {
            // In toggle mode looped is ignored: the object is shown, the animation plays on
            // trackID, and its completion callback hides the object again.
            if (toogleObjectOnAnimationPlay)
            {
                skeleton.gameObj_Cached.SetActive(true);
                skeleton.state.PlayAnimationWithOnCompleteCallback(animation, () => skeleton.gameObj_Cached.SetActive(false), trackID);
            }
            else
            {
                skeleton.state.SetAnimation(trackID, animation, looped);
            }
        }

        /// <summary>
        /// Builds the skeleton if it is not initialized, clears all tracks, then poses the skeleton
        /// at time 0 of the animation, showing its first frame without playing it.
        /// </summary>
        public void SetupAnimation()
        {
            if (skeleton.skeleton == null)
                skeleton.Initialize(false);
            skeleton.state.ClearTracks();
            skeleton.skeleton.PoseWithAnimation(animation, 0f, false);
        }
    }

    [Serializable]
    public class RunNextUnitParams
    {
        [StringOptionsContainer(noneLabel = "NEXT UNIT")]
        public string unitToRun;

        [Tooltip("Next unit will invoke onComplete than started( even than unit logic must wait for some event to call onComplete ) this is also means that next unit will automatically start next after it")]
        public bool continueExecution;
    }

    /// <summary>
    /// Base of every step. RunUnit prepares the unit and calls Run. Subclasses end a run by calling
    /// OnComplete, which resets the unit and then fires the callback, or InvokeOnComplete, which
    /// only fires the callback. The callback fires at most once per RunUnit call.
    /// </summary>
    [Serializable]
    public class BaseScenarioUnit
    {
        public string name;
        /// <summary>
        /// Set by the runner through SetOnCompleteListener; when it is null, completion triggers
        /// nothing further.
        /// </summary>
        protected Action onCompleteCallback;

        /// <summary>
        /// Empty means the next unit in list order; any other value names the unit to start, and
        /// "NONE" stops the chain in the builder.
        /// </summary>
        [StringOptionsContainer(noneLabel = "NEXT UNIT")]
        public string nextUnitRunType;

        [Tooltip("Next unit will invoke onComplete than started( even than unit logic must wait for some event to call onComplete ) this is also means that next unit will automatically start next after it")]
        public bool completeNextImmediately;

        [Tooltip("Functionality will be executed only once, all subsequent calls will be ignored( onComplete will be invoked instantly )")]
        public bool launchOneTime;
        /// <summary>
        /// Set on the first Run when launchOneTime is on; after that RunUnit skips Run and only
        /// fires the callback.
        /// </summary>
        protected bool launched;

        /// <summary>
        /// True only after OnComplete; InvokeOnComplete alone leaves it false.
        /// </summary>
        public bool unitComplete { get; protected set; }

        public virtual void GenerateName()
        {
            name = "EMPTY";
        }

        /// <summary>
        /// Empty here; units that jump to others by name override it to keep the runner.
        /// </summary>
        public virtual void Init(ICanRunScenarioUnit scenarioBuilder)
        {

        }

        /// <summary>
        /// Marks that Run has happened since the last reset, so ResetUnit overrides only undo work
        /// that was actually done.
        /// </summary>
        protected bool needReset;
        /// <summary>
        /// Armed by each RunUnit and cleared by the first InvokeOnComplete, so the callback fires
        /// once even when both an immediate completion and a later event occur.
        /// </summary>
        protected bool invokeOnComplete;

        public virtual void SetOnCompleteListener(System.Action _onComplete)
        {
            this.onCompleteCallback = _onComplete;
        }

        /// <summary>
        /// Adds to the existing callback instead of replacing it.
        /// </summary>
        public virtual void AddOnCompleteListener(System.Action _onComplete)
        {
            this.onCompleteCallback += _onComplete;
        }

        public virtual void RunUnit(bool runNextImmediately = false)
        {
            invokeOnComplete = true;

            // A launchOneTime unit that has already run completes at once without doing its work
            // again.
            if (launched)
            {
                InvokeOnComplete();
                return;
            }
            
            // Undoes anything left from a previous run before needReset is set for this one; on
            // the first run needReset is still false, so overrides skip their cleanup.
            ResetUnit();
            needReset = true;
            unitComplete = false;
            Run();

            // Example: a ClickableObjectUnit started this way fires its callback right after
            // adding its click listener. The later click still resets the unit but does not fire
            // the callback again.
            if (runNextImmediately)
                InvokeOnComplete();
        }

        /// <summary>
        /// Subclasses call this first so the one-time flag is set before their own work.
        /// </summary>
        protected virtual void Run()
        {
            if (launchOneTime)
            {
                launched = true;
            }
        }

        /// <summary>
        /// Resets before firing the callback, so cleanup such as removing a click listener happens
        /// before the next unit starts.
        /// </summary>
        public virtual void OnComplete()
        {
            ResetUnit();
            unitComplete = true;

            InvokeOnComplete();
        }

        protected virtual void InvokeOnComplete()
        {
            if (invokeOnComplete)
            {
                invokeOnComplete = false;
                if (onCompleteCallback != null)
                    onCompleteCallback();
            }
        }

        /// <summary>
        /// Clears needReset; overrides undo their own side effects when it was set.
        /// </summary>
        public virtual void ResetUnit()
        {
            needReset = false;
        }
    }

    /// <summary>
    /// Starts several named units in the given order, then completes at once without waiting for
    /// any of them; each started unit then follows its own wiring.
    /// </summary>
    [Serializable]
    public class RunMultipleUnitsUnit : BaseScenarioUnit
    {
        public RunNextUnitParams[] unitsToRun;
        ICanRunScenarioUnit scenarioUnitsPlayer;

        /// <summary>
        /// Keeps the runner used to start units by name.
        /// </summary>
        public override void Init(ICanRunScenarioUnit unitsPlayer)
        {
            scenarioUnitsPlayer = unitsPlayer;
        }

        protected override void Run()
        {
            base.Run();

            for (int i = 0; i < unitsToRun.Length; i++)
            {
                scenarioUnitsPlayer.RunScenarioUnit(unitsToRun[i].unitToRun, unitsToRun[i].continueExecution);
            }

            OnComplete();
        }

        public override void GenerateName()
        {
            // Example: entries A (true) and B (false) give "A(True) B(False) ", with a trailing
            // space.
            if (unitsToRun.Length == 0)
            {
                name = "EMPTY";
            }
            else
            {
                name = string.Empty;
            }

            for (int i = 0; i < unitsToRun.Length; i++)
            {
                name += unitsToRun[i].unitToRun + "(" + unitsToRun[i].continueExecution + ") ";
            }
        }
    }

    /// <summary>
    /// Waits for a click on a component implementing IClickable. With pauseExecution off, the chain
    /// continues at once while the click listener stays in place until the click or the next reset.
    /// </summary>
    [Serializable]
    public class ClickableObjectUnit : BaseScenarioUnit
    {
        [SceneObject(typeOfTheComponent = typeof(MonoBehaviour), withInterface = typeof(IClickable))]
        public MonoBehaviour clickableObject;
        IClickable clickableObj;
        public bool pauseExecution = true;

        public override void GenerateName()
        {
            name = clickableObject == null ? "!!! NULL !!!" : clickableObject.name;
        }

        protected override void Run()
        {
            base.Run();

            // The assigned component must implement IClickable, or this cast throws.
            clickableObj = (IClickable)clickableObject;
            clickableObj.AddOnClickListener(OnComplete);

            if (!pauseExecution)
                InvokeOnComplete();
        }

        public override void ResetUnit()
        {
            // needReset is false before the first Run, when clickableObj is still unset, so the
            // listener is only removed after it has been added.
            if (needReset)
            {
                base.ResetUnit(); 
                clickableObj.RemoveOnClickListener(OnComplete);      
            }
        }
    }

    /// <summary>
    /// Invokes a serialized UnityEvent and completes at once.
    /// </summary>
    [Serializable]
    public class UnityActionScnearionUnit : BaseScenarioUnit
    {
        public UnityEngine.Events.UnityEvent unityAction;

        /// <summary>
        /// Builds one line per persistent listener, as "index target: method" or "index NULL",
        /// joined with a newline and padding. For example, two listeners give "0 A: Foo" and "1 B:
        /// Bar" on separate lines. With zero listeners the name stays "!!! NULL !!!".
        /// </summary>
        public override void GenerateName()
        {
            name = string.Empty;

            if (unityAction == null || unityAction.GetPersistentEventCount() == 0)
            { 
                name = "!!! NULL !!!";            
            }

            int i = 0;
            int targetsCount = unityAction.GetPersistentEventCount();
            string separator = "\n                              ";

            for (; i < targetsCount; i++)
            {
                UnityEngine.Object target = unityAction.GetPersistentTarget(i);

                name += i;
                if (target == null)
                {
                    name += " NULL";
                }
                else
                {
                    name += " " + target.name + ": " + unityAction.GetPersistentMethodName(i);
                }

                if (i < targetsCount - 1)
                {
                    name += separator;
                }
            }
        }

        protected override void Run()
        {
            base.Run();
            unityAction.Invoke();
            OnComplete();
        }
    }

    /// <summary>
    /// Hands control to a component implementing ILogicUnit. When that component reports a string
    /// result, the unit starts the first entry of nextUnitsByLogic whose logicResult equals it.
    /// </summary>
    [Serializable]
    public class ExternalLogicUnit : BaseScenarioUnit
    {
        [SceneObject(typeOfTheComponent = typeof(MonoBehaviour), withInterface = typeof(ILogicUnit))]
        public MonoBehaviour logicUnitSelector;
        ILogicUnit logicUnit;
        /// <summary>
        /// Casts the assigned component once, on first use.
        /// </summary>
        ILogicUnit getLogicUnit { get { if (logicUnit == null) logicUnit = (ILogicUnit)logicUnitSelector; return logicUnit; }}

        public RunNextUnitWithLogicResult[] nextUnitsByLogic;
        ICanRunScenarioUnit scenarioUnitsPlayer;

        public override void Init(ICanRunScenarioUnit scenarioBuilder)
        {
            scenarioUnitsPlayer = scenarioBuilder;

            // When result routes exist, the ordinary next-unit link set by RunScenario is dropped,
            // so only a matching result continues the chain.
            if (nextUnitsByLogic.Length > 0)
                onCompleteCallback = null;
        }

        protected override void Run()
        {
            base.Run();
            getLogicUnit.RunLogic(OnLogicUnitComplete);
        }

        /// <summary>
        /// OnComplete runs first and fires any remaining callback; then only the first matching
        /// entry is started, and with no match nothing further runs. A null result, as
        /// CameraAnimationLogicUnit reports, matches only an entry whose logicResult is null.
        /// </summary>
        void OnLogicUnitComplete(string result)
        {
            OnComplete();

            for (int i = 0; i < nextUnitsByLogic.Length; i++)
            {
                if (nextUnitsByLogic[i].logicResult == result)
                {
                    scenarioUnitsPlayer.RunScenarioUnit(nextUnitsByLogic[i].unitToRun, nextUnitsByLogic[i].continueExecution);
                    break;
                }
            }
        }

        /// <summary>
        /// A jump target chosen by the logic unit's result string.
        /// </summary>
        [Serializable]
        public class RunNextUnitWithLogicResult : RunNextUnitParams
        {
            [StringOptionsContainer(dataField = "logicUnitSelector")]
            public string logicResult;
        }
    }

    /// <summary>
    /// Either adds this unit's UnityEvent as a listener to a target's IUnityEventHolder or removes
    /// all of the target's listeners, then completes at once.
    /// </summary>
    [Serializable]
    public class ListenerToEventUnit : BaseScenarioUnit
    {
        [Tooltip("If false listener will be removed")]
        public bool addListener;
        [SceneObject(typeOfTheComponent = typeof(MonoBehaviour), withInterface = typeof(IUnityEventHolder))]
        public MonoBehaviour targetObject;
        public UnityEngine.Events.UnityEvent eventListener;

        public override void GenerateName()
        {
            name = (targetObject == null ? "!!! NULLL !!!" : targetObject.gameObject.name) + (addListener ? " ADD " : " REMOVE LISTENERS ") + (addListener ? GetNameStringForEvent(eventListener) : string.Empty);
        }
        
        /// <summary>
        /// Describes only the first persistent target and method, and returns a marker when there
        /// is none.
        /// </summary>
        string GetNameStringForEvent(UnityEngine.Events.UnityEvent unityEvent)
        {
            if (unityEvent == null || unityEvent.GetPersistentEventCount() == 0 || unityEvent.GetPersistentTarget(0) == null)
                return "!!! TARGET NULL !!!";

            return unityEvent.GetPersistentTarget(0).name + " " + unityEvent.GetPersistentMethodName(0);
        }

        protected override void Run()
        {
            base.Run();
            // The target invokes eventListener each time it fires, until its listeners are
            // removed.
            if (addListener)
            {                
                ((IUnityEventHolder)targetObject).AddListener(eventListener.Invoke);
            }
            else
            {
                ((IUnityEventHolder)targetObject).RemoveAllListeners();
            }
            OnComplete();
        }
    }

    /// <summary>
    /// Overrides the chosen axes of a position, local or world, and completes at once.
    /// </summary>
    [Serializable]
    public class TransformUnit : BaseScenarioUnit
    {
        public Transform transform;
        public TransformProperties x, y, z;
        public bool local;

        public override void GenerateName()
        {
            name = transform == null ? "!! NULL !! " : transform.name;
        }

        protected override void Run()
        {
            base.Run();

            // Example: a position of (1, 2, 3) with only x set to 5 becomes (5, 2, 3); unset axes
            // keep their current values.
            Vector3 newPos = local ? transform.localPosition : transform.position;

            newPos.x = x.set ? x.position : newPos.x;
            newPos.y = y.set ? y.position : newPos.y;
            newPos.z = z.set ? z.position : newPos.z;

            if (local) 
            {
                transform.localPosition = newPos;
            }
            else
            {
                transform.position = newPos;
            }

            OnComplete();
        }

        [Serializable]
        public class TransformProperties
        {
            public float position;
            public bool set;
        }
    }
    #region SPINE_UNITS
    /// <summary>
    /// Plays one animation and decides when the chain continues: after the animation completes,
    /// when it starts, or at once.
    /// </summary>
    [Serializable]
    public class AnimationUnit : BaseScenarioUnit, IAnimationUnit
    {
        //Interface
        public SkeletonAnimation getSkeleton
        {
            get
            {
                return animationHolder.skeleton;
            }
        }

        public void SetupAnimation()
        {
            animationHolder.SetupAnimation();
        }

        public RunAnimationHolder animationHolder;

        public bool nextAfterAnimationComplete;
        public bool nextAtAnimationStart;

        public override void GenerateName()
        {
            name = (animationHolder.skeleton == null ? "! NULL !" : animationHolder.skeleton.gameObject.name) + ": " + animationHolder.animation + " (" + animationHolder.trackID + " " + animationHolder.looped + ")";
        }

        protected override void Run()
        {
            base.Run();

            // The callbacks are registered before PlayAnimation sets the animation, so they are
            // already in place when it starts.
            if (nextAfterAnimationComplete)
            {
                animationHolder.skeleton.state.SetCallbackAfterAnimationComplete(animationHolder.animation, OnComplete);
            }
            else if (nextAtAnimationStart)
            {
                animationHolder.skeleton.state.SetCallbackAtAnimationStart(animationHolder.animation, OnComplete, true);
            }
            else
            {
                OnComplete();//if animation starts instantly
            }

            // In the at-once case the chain has already moved on before this call, and with a
            // delay the animation starts later still.
            animationHolder.PlayAnimation();
        }
    }

    /// <summary>
    /// Plays a list of animations back to back on one track and completes as soon as they are
    /// queued, not when they finish.
    /// </summary>
    [Serializable]
    public class AnimationsQueueUnit : BaseScenarioUnit, IAnimationUnit
    {
        [SceneSkeleton(childOfThisObject = true)]
        public SkeletonAnimation skeleton;

        [SpineAnimation("", "", "animationStartsWith", null, dataField = "skeleton")]
        public string[] animations;

        public int trackID;
        public bool lastLooped;

        //Interface
        public SkeletonAnimation getSkeleton
        {
            get
            {
                return skeleton;
            }
        }

        /// <summary>
        /// Needs at least one animation; it poses the skeleton on the first.
        /// </summary>
        public void SetupAnimation()
        {
            if (skeleton.skeleton == null)
                skeleton.Initialize(false);
            skeleton.state.ClearTracks();
            skeleton.skeleton.PoseWithAnimation(animations[0], 0f, false);
        }

        public override void GenerateName()
        {
            string animationsString = string.Empty;
            foreach (string animation in animations)
            {
                animationsString += ">" + animation;
            }

            // Example: skeleton object Fish with animations idle and swim on track 0 gives
            // "Fish>idle>swim TrackID: 0".
            name = (skeleton == null ? "! NULL !" : skeleton.gameObject.name) + animationsString + " TrackID: " + trackID;
        }

        protected override void Run()
        {
            base.Run();

            // SetAnimation replaces whatever is on the track; the remaining animations are
            // appended with AddAnimation and no extra delay.
            skeleton.state.SetAnimation(trackID, animations[0], false);
            for (int i = 1; i < animations.Length; i++)
            {
                // With lastLooped, only the last animation loops.
                if (lastLooped && i == animations.Length - 1)
                {
                    skeleton.state.AddAnimation(trackID, animations[i], true, 0f);
                }
                else
                {
                    skeleton.state.AddAnimation(trackID, animations[i], false, 0f);
                }
            }

            OnComplete();
        }
    }

    /// <summary>
    /// Waits for a named Spine event on the skeleton before the chain continues.
    /// </summary>
    [Serializable]
    public class AnimationEventUnit : BaseScenarioUnit
    {
        [SceneSkeleton(childOfThisObject = true)]
        public SkeletonAnimation skeleton;

        [SpineEvent("", "", dataField = "skeleton")]
        public string eventName;

        public override void GenerateName()
        {
            name = (skeleton == null ? "! NULL !" : skeleton.gameObject.name) + "_" + eventName;
        }

        protected override void Run()
        {
            base.Run();
            // The event goes straight to InvokeOnComplete, so the unit's reset does not run and
            // unitComplete stays false; the callback still fires only once per run.
            skeleton.state.RegisterAnimationEvent(eventName, InvokeOnComplete, 1);
        }
    }

    /// <summary>
    /// Waits for a given animation to complete on its skeleton, also calling InvokeOnComplete
    /// directly, so unitComplete stays false.
    /// </summary>
    [Serializable]
    public class AnimationCompleteUnit : BaseScenarioUnit
    {
        public AnimationDataHolder animationData;

        public override void GenerateName()
        {
            name = (animationData.skeleton == null || animationData == null ? "! NULL !" : animationData.skeleton.gameObject.name) + "_" + animationData.animation + "_Complete";
        }

        protected override void Run()
        {
            base.Run();
            animationData.skeleton.state.SetCallbackAfterAnimationComplete(animationData.animation, InvokeOnComplete);
        }
    }
    #endregion
}
