/*
 * Defines the messages a tutorial step uses to draw arrows, focus cells and buttons, restrict
 * input and wait, plus four queries about the eraser and scissors buttons. Setup and cleanup hold
 * no state, and HasNextTutorial reports no step for any turn. Each query handler sets its flag to
 * true and returns true, whatever is asked.
 */
using System.Collections.Generic;
using Melvezo;

namespace MT
{
    /// <summary>
    /// In-stage tutorial director: its messages restrict and focus the board while a step runs,
    /// and its queries tell the item buttons what they may do. The stages here have no steps, so
    /// every item stays usable and cancelable.
    /// </summary>
    public class StageTutorial : ResettableEntity
    {
        public class DrawArrowBegin : MessageBase { public bool EraserButton; public bool ScissorsButton; }
        public class DrawArrowEnd : MessageBase { }
        public class FocusingBegin : MessageBase
        {
            /// <summary>
            /// The list is created with each message, so a sender can add cells directly.
            /// </summary>
            public List<PointI> Cells = new List<PointI>();
            public bool HighlightActionCount;
            public bool HighlightObjectiveGroup;
            public bool HighlightEraserButton;
            public bool HighlightScissorsButton;
            public bool HighlightHammerButton;
        }
        public class FocusingEnd : MessageBase { }
        public class RestrictControlBegin : MessageBase
        {
            /// <summary>
            /// ControlCells also starts empty, so a restriction sent without cells carries an empty
            /// list, not null.
            /// </summary>
            public List<PointI> ControlCells = new List<PointI>();
            public bool ProhibitSwap;
            public bool ProhibitBurst;
        }
        public class RestrictControlEnd : MessageBase { }
        public class TutorialWaitForStableBegin : MessageBase { }
        public class TutorialWaitForStableEnd : MessageBase { }
        public class TutorialDelayBegin : MessageBase { }
        public class TutorialDelayEnd : MessageBase { }
        /// <summary>
        /// Each query carries its answer back in the field its handler sets.
        /// </summary>
        public class EraserUsableQuery : QueryBase { public bool IsUsable; }
        public class EraserCancelableQuery : QueryBase { public bool IsCancelable; }
        public class ScissorsUsableQuery : QueryBase { public bool IsUsable; }
        public class ScissorsCancelableQuery : QueryBase { public bool IsCancelable; }

        protected override bool OnSetup()
        {
            return true;
        }

        protected override void OnCleanup()
        {
        }

        public bool HasNextTutorial(int turn)
        {
            return false;
        }

        [Handler] bool Handler(EraserUsableQuery q) { q.IsUsable = true; return true; }
        [Handler] bool Handler(EraserCancelableQuery q) { q.IsCancelable = true; return true; }
        [Handler] bool Handler(ScissorsUsableQuery q) { q.IsUsable = true; return true; }
        [Handler] bool Handler(ScissorsCancelableQuery q) { q.IsCancelable = true; return true; }
    }
}
