/*
 * Decides when two compilation entries count as the same, so that a list of compile errors can be
 * reduced to distinct ones. Equality uses source file, node path and message. The hash uses only
 * the file and the path, so equal entries always hash alike.
 */
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// A comparer which is used to generate a unique set of compile errors
    /// </summary>
    public class DistinctCompilationEventComparer : IEqualityComparer<CompilationEventPlusNode> 
    {

        /// <summary>
        /// Node paths are compared element by element in order, so [1,2] and [2,1] differ.
        /// </summary>
        public bool Equals(CompilationEventPlusNode compilationElement1, CompilationEventPlusNode compilationEvent2)
        {
            return compilationElement1.CompilationEvent.SourceFile == compilationEvent2.CompilationEvent.SourceFile 
                && compilationElement1.CompilationEvent.SourceNodePath.SequenceEqual(compilationEvent2.CompilationEvent.SourceNodePath)
                && compilationElement1.CompilationEvent.Message == compilationEvent2.CompilationEvent.Message;
        }

        /// <summary>
        /// Integers are XORed into the file's hash. Since the message is left out, entries that
        /// differ only in message land in the same bucket and are then separated by Equals.
        /// </summary>
        public int GetHashCode(CompilationEventPlusNode compilationEventPlusNode)
        {
            int hash = compilationEventPlusNode.CompilationEvent.SourceFile.GetHashCode();

            foreach (int path in compilationEventPlusNode.CompilationEvent.SourceNodePath)
            {
                hash = hash ^ path.GetHashCode();
            }
            return hash;
           
        }
    }
}
