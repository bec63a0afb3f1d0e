/*
 * Each helper performs an action on its argument, such as switching an FSM state, dispatching a
 * message or replying to a request, and then returns an instruction object taken from
 * ChoreInstructionDepot. AndContinue instead stores the enumerator on the depot's ExitAndContinue
 * instruction and returns that. The ContractAnnotation marks every call as one the caller's flow
 * does not continue past.
 */
using System;
using System.Collections;
using Object = System.Object;

namespace Melvezo
{
    public static class Exit
    {
        [JetBrains.Annotations.ContractAnnotation("=> halt")]
        public static object AndContinue(IEnumerator enumerator)
        {
            ExitAndContinueInstrution instruction = ChoreInstructionDepot.ExitAndContinue;
            instruction.Enumerator = enumerator;
            return instruction;
        }

        [JetBrains.Annotations.ContractAnnotation("=> halt")]
        public static object SwitchTo<T>(FSM<T> fsm, T state, bool recurrent = false) where T : struct
        {
            // The state switch runs immediately, at call time; the returned Exit instruction
            // carries no reference to the FSM or the state.
            fsm.SwitchTo(state, recurrent);
            return ChoreInstructionDepot.Exit;
        }

        [JetBrains.Annotations.ContractAnnotation("=> halt")]
        public static object Dispatch<T>(T msg, object filter = null) where T : MessageBase
        {
            msg.Dispatch(filter);
            return ChoreInstructionDepot.Exit;
        }

        [JetBrains.Annotations.ContractAnnotation("=> halt")]
        public static object DispatchResult<T>(T msg, bool success, object filter = null) where T : SuccessMessageBase
        {
            msg.DispatchResult(success, filter);
            return ChoreInstructionDepot.Exit;
        }

        [JetBrains.Annotations.ContractAnnotation("=> halt")]
        public static object Reply<T>(T req) where T: RequestBase
        {
            req.Reply();
            return ChoreInstructionDepot.Exit;
        }

        [JetBrains.Annotations.ContractAnnotation("=> halt")]
        public static object ReplyResult<T>(T req, bool success) where T : SuccessRequestBase
        {
            req.ReplyResult(success);
            return ChoreInstructionDepot.Exit;
        }

        [JetBrains.Annotations.ContractAnnotation("=> halt")]
        public static object AllChoreChain()
        {
            // Takes no argument and has no side effect; only the instruction returned differs.
            return ChoreInstructionDepot.ExitAllChain;
        }
    }
}
