/*
 * Carries processing results: a count of removed duplicate nodes and a list of created objects'
 * uint values.
 */
using System.Collections.Generic;

namespace WELBETOR.Plugins.Intergration.EvdaRen.Processor
{
    public class FJProcessingContext
    {
        public int RemovedDublicateNodeCount { get; internal set; } = 0;
        public List<uint> CreatedObjects { get; } = new List<uint>();
    }
}
