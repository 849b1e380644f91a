/*
 * Plain holder of one program node's attributes, filled by property setters or, for the four
 * placement fields, by the second constructor. It does nothing with them except print all sixteen
 * on one line.
 */
using System;

namespace CalraVia.TelveRix
{
    /// <summary>
    /// A program node of the program description: how it is shown and where its profiles stand in
    /// the project.
    /// </summary>
    public class ProgramInfo
    {
        public string Icon { get; set; }
        public string ViewMode { get; set; }
        public string DefaultView { get; set; }
        public string ProgramId { get; set; }
        public string IdCat { get; set; }
        public string ParentLeaf { get; set; }
        public string ProgramLeaf { get; set; }
        public int ProgramType { get; set; }
        public int ProgramNumber { get; set; }
        public bool AllowedChangeName { get; set; }
        public string RegExp { get; set; }
        public string RegExpMsg { get; set; }
        public int LinkedToNode { get; set; }
        public string Zones { get; set; }
        public string CategoryTag { get; set; }
        public string CategoryTagCom { get; set; }

        public ProgramInfo()
        {
        }

        /// <summary>
        /// Sets only the parent leaf, leaf, type and number; the other properties keep their
        /// defaults of null, 0 or false.
        /// </summary>
        public ProgramInfo(string parentLeaf, string programLeaf, int programType, int programNumber)
        {
            ParentLeaf = parentLeaf;
            ProgramLeaf = programLeaf;
            ProgramType = programType;
            ProgramNumber = programNumber;
        }

        public void ToConsole()
        {
            // Writes to standard output, with each placeholder index matching the argument order
            // below; null strings print as empty.
            Console.WriteLine("ProgramInfo id={0} idCat={1} icon={2} viewMode={3} defaultView={4} parentLeaf={5} programLeaf={6} programType={7} programNumber={8} allowedChangeName={9} regExp={10} regExpMsg={11} linkedToNode={12} zones={13} categoryTag={14} categoryTagCom={15}",
                ProgramId, IdCat, Icon, ViewMode, DefaultView, ParentLeaf, ProgramLeaf, ProgramType, ProgramNumber,
                AllowedChangeName, RegExp, RegExpMsg, LinkedToNode, Zones, CategoryTag, CategoryTagCom);
        }
    }
}
