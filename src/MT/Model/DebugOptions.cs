/*
 * Dev-editable debug values: five integer ReportVariable slots and one flag, EditorAdSuccess,
 * which defaults to true.
 */
using UnityEngine;
using Melvezo;

namespace MT.Model {
    [DevVariableGroup]
    public static class DebugOptions {
        public static ReportVariable<int> Int01;
        public static ReportVariable<int> Int02;
        public static ReportVariable<int> Int03;
        public static ReportVariable<int> Int04;
        public static ReportVariable<int> Int05;

        public static bool EditorAdSuccess = true;        
    }
}
