using System;
using System.Diagnostics;
using DebuggerShared.Roslyn;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Extension_Methods.DotNet_Extensions
{
    public class SwitchOnType<T1, TResult>
    {
        bool _break = false;
        T1 objectSwitchedOn; //this object will get "contaminated" when a previous "Case" returns true
        TResult _result;

            [DebuggerStepThrough]
            public  SwitchOnType(T1 obj)
            {
                    objectSwitchedOn = obj;
            }

            [DebuggerStepThrough]
            public SwitchOnType<T1, TResult> Case<T2>(Func<T2, TResult> caseBlock) where T2 : T1
            {
		            if (!_break) //If a previous case hasn't returned true, then this object 
                                 //is not "contaminated" yet, so continue.
                    {
                           if (objectSwitchedOn is T2) // if the conditional case is met:
                           {
				                _result = caseBlock((T2)objectSwitchedOn); // do the task ("block of code") Func<T2, TResult> caseBlock
                                _break = true;
                           }
                    }

		       return(this); // This is enabling consecutive ".Case" extensions to be used after a previous "Case", without creating circular problems.
            }

            //This is used to return the good object when the default case, and therefore nothing more is needed to be done
            //with any remaining "else" cases 
            [DebuggerStepThrough]
            public TResult Default(Func<T1, TResult> caseBlock) 
            {
		            if (!_break)  //If a previous 'Case' method hasn't returned true, then this 
                                  //object is not "contaminated" yet.
                    {
                        _result = caseBlock(objectSwitchedOn); //do the default task
                    }
                
                return(_result);
            }

    }
    public class SwitchOnITypeSymbolConcreteType<TResult>
    {
        bool _break = false;
        ITypeSymbol _typeSymbolSwitchedOn; //this object will get "contaminated" when a previous "Case" returns true
        TResult _result;

        [DebuggerStepThrough]
        public SwitchOnITypeSymbolConcreteType(ITypeSymbol typeSymbol)
        {
            _typeSymbolSwitchedOn = typeSymbol;
        }

        [DebuggerStepThrough]
        public SwitchOnITypeSymbolConcreteType<TResult> Case<T2>(Func<ITypeSymbol, TResult> caseBlock)
        {
            if (!_break) //If a previous case hasn't returned true, then this object 
            //is not "contaminated" yet, so continue.
            {
                if (_typeSymbolSwitchedOn != null && _typeSymbolSwitchedOn.Is(typeof(T2)))
                    //if the conditional case is met:
                {
                    _result = caseBlock(_typeSymbolSwitchedOn);
                        // do the task ("block of code") Func<ITypeSymbol, TResult> caseBlock
                    _break = true;
                }
            }

            return this;
                // This is enabling consecutive ".Case" extensions to be used after a previous "Case", without creating circular problems.
        }

        //This is used to return the good object when the default case, and therefore nothing more is needed to be done
        //with any remaining "else" cases 
        [DebuggerStepThrough]
        public TResult Default(Func<ITypeSymbol, TResult> caseBlock)
        {
            if (!_break) //If a previous 'Case' method hasn't returned true, then this 
            //object is not "contaminated" yet.
            {
                _result = caseBlock(_typeSymbolSwitchedOn); //do the default task
            }

            return _result;
        }

    }
}
