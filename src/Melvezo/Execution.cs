using System;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// The frame driver on the start scene: Awake runs the game's Bootstrap, then every frame
    /// pumps GameSystem; quitting sends Quitting and cleans GameSystem up.
    /// </summary>
    public class Execution : MonoBehaviour
    {
        public class Awaked : MessageBase
        {
        }

        public class Started : MessageBase
        {
        }

        public class Focused : MessageBase
        {
            public bool Focus;
        }

        public class Quitting : MessageBase
        {
        }

        /// <summary>
        /// Set once the Bootstrap has run through; a failed start-up leaves the frame loop idle.
        /// </summary>
        private bool isRunning;

        void Awake()
        {
            DontDestroyOnLoad(gameObject);
            GameSystem.CoroutineProcessor = this;
            var type = typeof(Bootstrap).Assembly.GetTypes().Single(t => t.IsSubclassOf(typeof(Bootstrap)) && !t.IsAbstract);
            ((Bootstrap)Activator.CreateInstance(type)).Run();
            isRunning = true;
            new Awaked().Dispatch();
        }

        void Start()
        {
            if (isRunning)
            {
                StartCoroutine(EndOfFrame());
                new Started().Dispatch();
            }
        }

        void Update()
        {
            if (isRunning)
            {
                GameSystem.Update();
                GameSystem.LastUpdate();
            }
        }

        void FixedUpdate()
        {
            if (isRunning)
            {
                GameSystem.BeginFixedUpdate();
                GameSystem.EndFixedUpdate();
            }
        }

        void LateUpdate()
        {
            if (isRunning)
            {
                GameSystem.LateUpdate();
            }
        }

        /// <summary>
        /// The frame has been drawn by the time the end of the frame comes.
        /// </summary>
        IEnumerator EndOfFrame()
        {
            while (isRunning)
            {
                yield return new WaitForEndOfFrame();
                if (isRunning)
                {
                    GameSystem.OnDisplaying();
                    GameSystem.EndFrame();
                }
            }
        }

        void OnApplicationFocus(bool focus)
        {
            if (isRunning)
            {
                new Focused { Focus = focus }.Dispatch();
            }
        }

        void OnApplicationQuit()
        {
            if (isRunning)
            {
                isRunning = false;
                new Quitting().Dispatch();
                GameSystem.Cleanup();
            }
        }
    }
}
