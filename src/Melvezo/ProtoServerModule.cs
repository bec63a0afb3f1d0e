/*
 * Module that logs lifecycle messages and a periodic counter. When running headless, it empties
 * the UI root's children as soon as it is registered.
 */
using UnityEngine;

namespace Melvezo
{
    public class ProtoServerModule : Module
    {
        /// <summary>
        /// Bound through SceneObject("UIRoot"). OnRegistered dereferences it in headless mode, so
        /// it must already be set at that point.
        /// </summary>
        [SceneObject("UIRoot")] private GameObject uiRoot;
        private int seq = 0;
        /// <summary>
        /// Five-second period on the DateTime clock. Each time IsPeriodOver reports true, Update
        /// logs seq and then increments it.
        /// </summary>
        private TimeTracker tracker = TimeTracker.Create(5f, ClockType.DateTime);

        public override void OnRegistered()
        {
            if (ApplicationEx.IsHeadless)
                uiRoot.transform.ClearChildren();
        }

        public override void Update()
        {
            if (tracker.IsPeriodOver)
                Debug.Log("Periodic Text: " + seq++);
        }

        public override void OnUnregistering()
        {
            UnityEngine.Debug.Log("ProtoServerModule.OnUnregistering(): ");
        }

        /// <summary>
        /// All three Handler overloads differ only by message type, and each one only writes a log
        /// line.
        /// </summary>
        [Handler] 
        private void Handler(Execution.Awaked msg)
        {
            UnityEngine.Debug.Log("ProtoServerModule.Handler(Awaked): ");
        }
        
        [Handler] 
        private void Handler(Execution.Started msg)
        {
            UnityEngine.Debug.Log("ProtoServerModule.Handler(Started): ");
        }
        
        [Handler] 
        private void Handler(Execution.Quitting msg)
        {
            UnityEngine.Debug.Log("ProtoServerModule.Handler(Quitting): ");
        }
    }
}
