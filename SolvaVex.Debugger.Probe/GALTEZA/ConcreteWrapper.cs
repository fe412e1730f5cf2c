/*
 * Wraps one item flowing through an analysed query so it can carry links to the wrappers it was
 * produced from, plus a flow node and a free tag. Each constructor stores the item, records every
 * given source, and tells that source about this wrapper through AddDestination. The first source
 * is kept in its own field and only later ones go into a list made on demand, so a wrapper built
 * from a single source allocates no list. Payload and the implicit conversion both hand back the
 * wrapped item.
 */
using System.Collections.Generic;
using DebuggerShared.Visualizer.FluentAnalysis;

namespace GALTEZA
{
    public class ConcreteWrapper<TPart> : IWrapperWithPart<TPart>, IWrapper
    {
        private readonly         TPart                _part;
        private                  List<IWrapper>       _sourceWrappers;
        private                  IWrapper             _firstSourceWrapper;

        internal ConcreteWrapper(TPart part)
        {
            _part = part;
        }

        internal ConcreteWrapper(TPart part, IWrapper sourceWrappers)
        {
            _part = part;
            AddSource(sourceWrappers);
            sourceWrappers?.AddDestination(this);
        }

        internal ConcreteWrapper(TPart part, IWrapper[] sourceWrappers)
        {
            _part = part;
            if(sourceWrappers != null)
                foreach(var sourceWrapper in sourceWrappers)
                {
                    AddSource(sourceWrapper);
                    sourceWrapper.AddDestination(this);
                }
        }

        internal ConcreteWrapper(TPart part, IEnumerable<IWrapper> sourceWrappers)
        {
            _part = part;
            if(sourceWrappers != null)
                foreach(var sourceWrapper in sourceWrappers)
                {
                    AddSource(sourceWrapper);
                    sourceWrapper.AddDestination(this);
                }
        }

        public TPart                  Part                { get { return _part; } }
        public IWrapper               FirstSourceWrapper  { get { return _firstSourceWrapper; } }
        public FlowNode               FlowNode            { get; set; }
        public object Tag { get; set; }

        public void AddDestination(IWrapper destination)
        {
        }

        private void AddSource(IWrapper sourceWrapper)
        {
            // For example, sources A, B, C leave A in the first-source field and B and C in the
            // list. A null single source leaves the field null.
            if(_firstSourceWrapper == null)
            {
                _firstSourceWrapper = sourceWrapper;
                return;
            }

            if(_sourceWrappers == null)
                _sourceWrappers = new List<IWrapper>();
            _sourceWrappers.Add(sourceWrapper);
        }

        public object Payload => _part;
        
        public static implicit operator TPart(ConcreteWrapper<TPart> wrapper)
        {
            return wrapper.Part;
        }

        public override string ToString()
        {
            // A null item prints as an empty string rather than throwing.
            return Part == null ? string.Empty : Part.ToString();
        }
    }
}
