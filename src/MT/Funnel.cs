/*
 * Sends named funnel events to two analytics sinks at once: the ToyModule funnel, and Unity
 * Analytics custom events prefixed with "Funnel_". Send is the static entry point and looks up the
 * registered Funnel instance on every call, so the module must be registered before the first
 * call. ValidateUnityFunnel sends a fixed sequence of event names straight to Unity Analytics and
 * then flushes them.
 */
using MT.Model;

using Melvezo;

using UnityEngine.Analytics;

using System.Collections.Generic;

namespace MT
{
    public class Funnel : Module
    {
        [Injection]
        private ToyModule toyModule;

        public override void OnRegistered()
        {

        }

        /// <summary>
        /// Only the Unity side receives the optional data, while the Toy side gets just the name.
        /// </summary>
        public static void Send(string name, Dictionary<string, object> data = null)
        {
            var funnel = GameSystem.FindModule<Funnel>();
            funnel.SendToyFunnel(name);
            funnel.SendUnityFunnel(name, data);
        }

        private void SendToyFunnel(string name)
        {
            this.toyModule.SendFunnel(name);
        }

        private void SendUnityFunnel(string name, Dictionary<string, object> data = null)
        {
            // A name of "Stage_01_Start" becomes the event "Funnel_Stage_01_Start". The data may
            // be null.
            Analytics.CustomEvent("Funnel_" + name, data);
        }

        private void ValidateUnityFunnel()
        {
            SendUnityFunnel("AppLaunch");
            SendUnityFunnel("Download2_Start");
            SendUnityFunnel("Download2_Complete");
            SendUnityFunnel("EnterToyComplete");
            SendUnityFunnel("ToyAuthComplete");
            SendUnityFunnel("NPSNComplete");
            SendUnityFunnel("Game_Start");
            SendUnityFunnel("Load_Town_Module_Complete");
            SendUnityFunnel("Load_Thumbnail_Module_Complete");
            SendUnityFunnel("Load_All_Module_Complete");
            SendUnityFunnel("Cutscene_01_Start");
            SendUnityFunnel("Stage_01_Start");
            SendUnityFunnel("Stage_01_Match");
            SendUnityFunnel("Stage_01_Complete");
            SendUnityFunnel("Stage_01_Reward");
            SendUnityFunnel("Cutscene_02_Start");
            SendUnityFunnel("Tutorial_Select_TodoList");
            SendUnityFunnel("TodoList_01-01_Start");
            SendUnityFunnel("Tutorial_Select_Cloth");
            SendUnityFunnel("Tutorial_Collection_Start");
            SendUnityFunnel("Tutorial_Collection_Complete");
            SendUnityFunnel("Tutorial_Select_Play");
            // Sends a start and a complete event for stages 2 through 49. A literal 0 precedes the
            // number, so 2 gives "Stage_02_Start" and 12 gives "Stage_012_Start".
            for (int i = 2; i < 50; ++i)
            {
                SendUnityFunnel(string.Format("Stage_0{0}_Start", i));
                SendUnityFunnel(string.Format("Stage_0{0}_Complete", i));
            }            

            // Sends the queued events immediately and logs the returned AnalyticsResult.
            AnalyticsResult result = Analytics.FlushEvents();
            UnityEngine.Debug.Log("FlushEvent(): " + result);
        }
    }
}
