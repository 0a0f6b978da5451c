using System;
using System.Collections.Generic;
using System.Text;
using SCH;

namespace Pads.Logic.Exporter
{
    /// <summary>
    /// The part type of off-page ports and power objects: their sets ($OSR_SYMS, $PWR_SYMS, $GND_SYMS)
    /// are written once for the sheet by Utils.WritePORT_SYMSDecal, so one such item writes nothing.
    /// </summary>
    class SchPartType
    {
        public readonly PartTypeID Kind;

        public SchPartType(PartTypeID kind)
        {
            Kind = kind;
        }

        public virtual void Write(StringBuilder sb)
        {
        }

        /// <summary>
        /// NAME FAMILY ngates nsigpins kind 0, then the time stamp.
        /// </summary>
        public static void WriteHeader(StringBuilder sb, string name, string family, int gates, PartTypeID kind)
        {
            sb.AppendLine(string.Format("{0,-16} {1} {2} {3} {4} {5}", name, family, gates, 0, (int)kind, 0));
            sb.AppendLine("TIMESTAMP " + DateTime.Now.ToString("yyyy.MM.dd.HH.mm.ss"));
        }
    }

    /// <summary>
    /// One *PARTTYPE* item of a component or a sheet symbol: a GATE block for each of its gates.
    /// </summary>
    class SchComponentPartType : SchPartType
    {
        public readonly string Name;
        private readonly string family;
        private readonly List<SchGate> gates;

        public SchComponentPartType(string name, string family, PartTypeID kind, List<SchGate> gates)
            : base(kind)
        {
            Name = name;
            this.family = family;
            this.gates = gates;
        }

        public override void Write(StringBuilder sb)
        {
            WriteHeader(sb, Name, family, gates.Count, Kind);
            foreach (SchGate gate in gates)
            {
                sb.AppendLine(string.Format("GATE {0} {1} {2}", 1, gate.Pins.Count, 0));
                sb.AppendLine(gate.GateName);
                foreach (SchPin pin in gate.Pins)
                {
                    sb.AppendLine(string.Format("{0} {1} {2} {3}", pin.Designator, 0, PinType(pin.ElectricalType), pin.Caption));
                }
            }
            sb.AppendLine("");
        }

        /// <summary>
        /// PADS pin type: L input, S output, B bidirectional, C open collector, O open emitter,
        /// T tri-state, P power, U passive.
        /// </summary>
        private static char PinType(TPinElectrical electrical)
        {
            switch (electrical)
            {
                case TPinElectrical.eElectricInput: return 'L';
                case TPinElectrical.eElectricOutput: return 'S';
                case TPinElectrical.eElectricIO: return 'B';
                case TPinElectrical.eElectricOpenCollector: return 'C';
                case TPinElectrical.eElectricOpenEmitter: return 'O';
                case TPinElectrical.eElectricHiZ: return 'T';
                case TPinElectrical.eElectricPower: return 'P';
                default: return 'U';
            }
        }
    }
}
