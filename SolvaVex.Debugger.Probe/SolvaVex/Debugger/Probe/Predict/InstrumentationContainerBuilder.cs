using SolvaVex.Debugger.Probe.Predict.OperationsMetadata;
using System;
using System.Linq;
using System.Collections.Generic;
using ProtoBuf;

namespace SolvaVex.Debugger.Probe.Predict
{
    /// <summary>
    ///  InstrumentationContainerBuilder - we use this class to save current state of all the instrumented operations
    /// </summary>
    [ProtoContract(SkipConstructor =true, UseProtoMembersOnly = true)]
    public class InstrumentationContainerBuilder
    {
        /// <summary>
        /// Initial store capacity and resize step; with Factor 2 the next resize check fires at
        /// index 99999.
        /// </summary>
        public const int PredictValueStoreSizeMultiplier = 50000;
        /// <summary>
        /// Slot 0 is reserved for NotDisplay; real values start at index 1 because the index is
        /// pre-incremented before use.
        /// </summary>
        public object[] PredictValuesStore;
        public readonly Stack<OperationContainerMetadata> Operations;
        public int CurrentPredictValuesStoreIndex;
        /// <summary>
        /// Mirrors the Operations stack with undo actions so a return, throw, break or continue can
        /// close every open scope it jumps out of.
        /// </summary>
        private readonly Stack<FinalizeAction> _actionsOnUnpredictJumps;

        /// <summary>
        /// Built from the Operations Stack.
        /// </summary>
        [ProtoMember(1, DataFormat = DataFormat.Group, AsReference = true)] public Method RootMethod;

        //In case the code includes try-catch or loop - we sometimes need to record additional operations although its known the method will not be complete 
        private int _tryCatchLevel;
        private bool _isInsideCase;
        private bool _isIndiseLoop;
        private bool _waitForNextThrow;
        private Variable _currentLoopExpression;

        /// <summary>
        /// how many times we need to resize the PredictValuesStore
        /// </summary>
        public int Factor = 1;

      
        /// <summary>
        /// This flag determine that all the predict probes in the file will not operate until the flag will set to false. We use it in case the file have 2 rewrites, one in Roslyn and one in PE. When Roslyn exist we turn off the PE execution 
        /// </summary>
        private bool _skipAll = false;

        public InstrumentationContainerBuilder()
        {
            // Must stay in sync with PredictValueStoreSizeMultiplier, because the modulo check in
            // ResizeIfNecessary assumes the first length equals it.
            this.PredictValuesStore = new object[PredictValueStoreSizeMultiplier];
            this.PredictValuesStore[0] = Predict.PredictProbeConsts.NotDisplay;
            this._actionsOnUnpredictJumps = new Stack<FinalizeAction>();
            this.Operations = new Stack<OperationContainerMetadata>();
        }

        /// <summary>
        ///  Sets the Root Operation - we built the operations tree from the Operations Stack. 
        /// This function have to be called before we want to analize our instrumentation container
        /// </summary>
        public void InitRootMethod()
        {
            // GetRootOperation drains Operations, so it must run only once; a second call would
            // pop an empty stack.
            if (this.RootMethod == null)
                this.RootMethod = GetRootOperation();
        }

        /// <summary>
        /// Builds the Operations tree from the Operations Stack.
        /// </summary>
        private Method GetRootOperation()
        {
            // Pops until the root Method, attaching each popped node to the one below it, so
            // unclosed loops and bodies still end up in the tree. Throws if no root Method was
            // pushed.
            var op = this.Operations.Pop();
            while ((op as Method) == null || !(op as Method).IsRoot)
            {
                var temp = op;
                op = this.Operations.Pop();
                op.Operations.Add(temp);
            }

            return op as Method;
        }

        /// <summary>
        /// creation of new object is expensive - we sends this to the rewritten code so we will not have to create new instance to track
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public T CloneWorkaround<T>(T obj)
        {
            // throw proxy exception to signal the hook to redirect the call to CloneWorkaround
            throw new NotImplementedException("Hooked");
        }

        /// <summary>
        /// This function is called only if the Roslyn have been rewrite before PE and it is required to make bigger array
        /// </summary>
        /// <param name="n"></param>
        /// <param name="shouldResize"></param>
        public void ResizeIfNecessary(int n, bool shouldResize)
        {
            if (shouldResize)
            {
                Factor++;
                // Doubling here keeps Length equal to PredictValueStoreSizeMultiplier times a
                // power of two, while Factor only grows by one.
                object[] newArray = new object[this.PredictValuesStore.Length * 2];
                Array.Copy(this.PredictValuesStore, newArray, this.PredictValuesStore.Length);
                this.PredictValuesStore = newArray;
            }
            else
            {
                ResizeIfNecessary();
            }

        }

        /// <summary>
        /// Doubles the PredictValuesStore when the next value index reaches its current capacity
        /// </summary>
        private void ResizeIfNecessary()
        {
            // Reads the index from the static Hook.ContainerBuilder, not from this instance. It
            // resizes only when index plus one is an exact multiple, so skipping past that value
            // skips the resize.
            if ((Hook.ContainerBuilder.CurrentPredictValuesStoreIndex + 1) % (PredictValueStoreSizeMultiplier * Factor) == 0)
            {
                Factor++;
                object[] newArray = new object[this.PredictValuesStore.Length * 2];
                Array.Copy(this.PredictValuesStore, newArray, this.PredictValuesStore.Length);
                this.PredictValuesStore = newArray;
            }
        }

        /// <summary>
        /// Creates a new Loop operation under the root method and a LoopState to collect the operations before the first iteration
        /// </summary>
        /// <param name="id"></param>
        public void BeginLoop(int id)
        {
            // Operations.Last() on a Stack is the bottom element, the root Method, so every Loop
            // is parented to the root whatever the nesting.
            Operations.Push(new Loop(id, (Method)Operations.Last()));
            // The LoopState collects the condition evaluation before the first iteration, and
            // between later iterations.
            Operations.Push(new LoopState(Operations.Peek()));
            _actionsOnUnpredictJumps.Push(new FinalizeAction(PredictProbeConsts.ActionNames.Loop, () =>
            {
                EndLoop(true);
            }));
        }
      
        /// <summary>
        /// If this is the first time we called this function during the current loop, we create a new LoopIteration operation.
        /// Otherwise we created a new LoopState Operation which means we are between iterations.
        /// </summary>
        public void BeginInsideLoop()
        {
            _isIndiseLoop = true;
            if (Operations.Peek() is LoopState)
            {
                var loopState = (LoopState)Operations.Pop();
                // The iteration number is the count of operations already added to the Loop, so
                // iterations are numbered 0, 1, 2 in order.
                var iterationCount = Operations.Peek().Operations.Count;
                var loopIteration = new LoopIteration(iterationCount, Operations.Peek());

                //copy loopState content to iteration
                loopState.Operations.ForEach(op => loopIteration.Operations.Add(op));

                // Temporarily removes the Loop to check whether this loop is nested inside an
                // outer iteration, then restores it.
                var temp = Operations.Pop();

                if (Operations.Peek() is LoopIteration)
                    _currentLoopExpression = (Variable)(loopState.Operations.Last());

                Operations.Push(temp);
                Operations.Push(loopIteration);
            }
            else if (Operations.Peek() is Method && ((Method)Operations.Peek()).IsRoot)
            {
                //case of while(true) without curly brackets
                var node = (Method)Operations.Peek();
                var last = node.Operations.Last();
                // Creates the Loop and LoopState after the fact, then discards the LoopState and
                // moves everything logged on the root into iteration 0.
                BeginLoop(last.NodeId);

                Operations.Pop();
                var loopIteration = new LoopIteration(0, Operations.Peek());
                node.Operations.ForEach(op => loopIteration.Operations.Add(op));
                ((Variable) loopIteration.Operations.Last()).UpdateValueForIteration(loopIteration);
                node.Operations.Clear();
                Operations.Push(loopIteration);
            }
            else
                throw new InvalidOperationException("Must be follow a LoopState or RootMethod");

            // Pushed on both paths so a continue or break can close the iteration through
            // FinalizeOperation.
            _actionsOnUnpredictJumps.Push(new FinalizeAction("InsideLoop", () =>
            {
                EndInsideLoop(true);
            }));
        }

        /// <summary>
        ///  Pop the LoopIteration and clean the loop state after we made iteration
        /// </summary>
        /// <param name="fromFinalizer">if the finalize action called from finalize we dont need to search the action in the stack</param>
        public void EndInsideLoop(bool fromFinalizer = false)
        {
            if (!(Operations.Pop() is LoopIteration loopIteration))
                throw new InvalidOperationException("Can be call only within a LoopIteration");

            AddOperation(loopIteration);
            // A new LoopState is pushed immediately so the next condition check lands between
            // iterations and BeginInsideLoop finds it.
            Operations.Push(new LoopState(Operations.Peek()));

            if(!fromFinalizer)
                _actionsOnUnpredictJumps.Pop();
            _isIndiseLoop = false;
        }

        /// <summary>
        /// Pop the LoopState and Loop Operation, add the loop to the current operation and call EndLoop
        /// </summary>
        /// <param name="fromFinalizer"></param>
        public void EndLoop(bool fromFinalizer = false)
        {
            // Expects the LoopState left by EndInsideLoop or BeginLoop on top; this pop order must
            // match those pushes.
            if (!(Operations.Pop() is LoopState))
            {
                throw new InvalidOperationException("Must be follow a LoopState");
            }
            if (!(Operations.Pop() is Loop loop))
            {
                throw new InvalidOperationException("Must be follow a Loop");
            }
            loop.IsLoopFinish = true;
            AddOperation(loop);
            loop.EndLoop();

            if (Operations.Peek() is LoopIteration loopIteration)
            {
                // After an inner loop finishes, the outer loop's expression is re-bound to the
                // outer iteration that is now on top.
                _currentLoopExpression?.UpdateValueForIteration(loopIteration);
            }

            if(!fromFinalizer)
                _actionsOnUnpredictJumps.Pop();
        }

        /// <summary>
        /// Create a new branch for every entry in if/else/try/case blocks. 
        /// </summary>
        /// <param name="id"></param>
        /// <param name="type">if/else/try/case</param>
        public void LogEnterBranch(int id, string type)
        {
            // Branch nesting is tracked per Loop only while an iteration is open; outside loops
            // only the finalizer is pushed.
            if (Operations.Peek() is LoopIteration loopIteration)
            {
                var loop = (Loop) loopIteration.Parent;
                if (loop.BranchesStack.Count > 0)
                {
                    var parent = loop.BranchesStack.Peek();
                    loop.AddBranch(id, parent);
                }
                else
                    loop.AddBranch(id, loop.NodeId);
            }

            if (type == PredictProbeConsts.ActionNames.Case)
            {
                _isInsideCase = true;
                _actionsOnUnpredictJumps.Push(new FinalizeAction(type, () =>
                {
                    _isInsideCase = false;
                    LogExitBranch(true);
                }));
            }
            else if (type == PredictProbeConsts.ActionNames.Try)
            {
                //add dummy operation so will know when we entered the try in case additional exception had accursed at the catch clause
                AddOperation(new Variable(id, 0, Operations.Peek()));

                _tryCatchLevel++;
                _actionsOnUnpredictJumps.Push(new FinalizeAction(type, () =>
                {
                    _tryCatchLevel--;
                    LogExitBranch(true);
                }));
            }
            else
                _actionsOnUnpredictJumps.Push(new FinalizeAction(type, () => LogExitBranch(true)));
        }

        /// <summary>
        /// Marks the end of a branch
        /// </summary>
        /// <param name="fromFinalizer"></param>
        public void LogExitBranch(bool fromFinalizer = false)
        {
            if (Operations.Peek() is LoopIteration loopIteration)
            {
                var loop = (Loop)loopIteration.Parent;
                loop.RemoveBranch();
            }

            if(!fromFinalizer)
                _actionsOnUnpredictJumps.Pop();
        }

        /// <summary>
        /// Finalize all the operations that need to be closed by thier return, throw, continue statements
        /// </summary>
        /// <param name="name"></param>
        public void LogJump(string name, bool isCatchClause, int id)
        {
            // A throw outside any try is ignored entirely: nothing is recorded and no scopes are
            // unwound.
            if (name.StartsWith(PredictProbeConsts.JumpsKind.Throw) && _tryCatchLevel == 0)
                return;

            // Non-short-circuit & is used; every operand is still evaluated, so the result is the
            // same as with &&.
            if (name == "throw SolvaVexExceptionSign;" & isCatchClause && _waitForNextThrow)
            {
                FinalizeOperation(_tryCatchLevel == 0 ? PredictProbeConsts.ActionNames.RootMethod : PredictProbeConsts.ActionNames.Try);
                _waitForNextThrow = false;
                return;
            }

            _waitForNextThrow = false;

            AddOperation(new Variable(id, 0, Operations.Peek()));

            // Keeps only the first word without its semicolon, so "return x;" becomes "return" and
            // "break;" becomes "break".
            var jumpName = name.Split(' ').First().Trim().Trim(';');
            switch (jumpName)
            {
                case PredictProbeConsts.JumpsKind.Throw:
                    if (isCatchClause)
                        FinalizeOperation(_tryCatchLevel == 0 ? PredictProbeConsts.ActionNames.RootMethod : PredictProbeConsts.ActionNames.Try);
                    else
                        _waitForNextThrow = true;
                    break;
                case PredictProbeConsts.JumpsKind.Return:
                    FinalizeOperation(PredictProbeConsts.ActionNames.Method);
                    break;
                case PredictProbeConsts.JumpsKind.Continue:
                    FinalizeOperation(PredictProbeConsts.ActionNames.InsideLoop);
                    break;
                case PredictProbeConsts.JumpsKind.Break:
                    // Break closes the nearest open case or loop iteration, whichever was entered
                    // last.
                    var breakTarget = _actionsOnUnpredictJumps.Select(a => a.Name).FirstOrDefault(n => n == PredictProbeConsts.ActionNames.Case || n == PredictProbeConsts.ActionNames.InsideLoop);
                    FinalizeOperation(breakTarget ?? (_isInsideCase ? PredictProbeConsts.ActionNames.Case : PredictProbeConsts.ActionNames.InsideLoop));
                    break;
                default:
                    throw new ArgumentException("unidentified jump type");
            }
        }

        /// <summary>
        /// Pop all of the operations from stack includes the operation we looking for to finalize  
        /// </summary>
        /// <param name="name"></param>
        private void FinalizeOperation(string name)
        {
            // With nothing open there is no root action to stop on, and popping would throw.
            if (name == PredictProbeConsts.ActionNames.RootMethod && (_actionsOnUnpredictJumps.Count == 0))
                return;

            FinalizeAction action;
            do
            {
                action = _actionsOnUnpredictJumps.Pop();
                action.Action();
            } while (action.Name != name &&
                     !(_actionsOnUnpredictJumps.Count == 0 && action.Name == PredictProbeConsts.ActionNames.RootMethod));
        }

        /// <summary>
        /// Create a new instance of the Variable class and assigned her to the PredictValuesStore. 
        /// </summary>
        /// <param name="nodeId"></param>
        public void LogVariableChange(int nodeId)
        {
            if (_skipAll)
                return;

            // Pre-increment reserves the value slot this Variable refers to; the instrumented code
            // is expected to write the value there.
            AddOperation(new Variable(nodeId, ++this.CurrentPredictValuesStoreIndex, Operations.Peek()));
        }

        public void LogException(int nodeId)
        {
            if (_skipAll)
                return;

            AddOperation(new Variable(nodeId, ++this.CurrentPredictValuesStoreIndex, Operations.Peek(), true));
        }

        public void LogVoid(int nodeId)
        {
            if (_skipAll)
                return;

            AddOperation(new Variable(nodeId, 0, Operations.Peek()));
        }

        /// <summary>
        /// This function only called when there's two rewrites and the first one is before all the functions in the code. 
        /// We need to do it because in Roslyn we modify the code before {}. So all the things Roslyn put before the function in the PE we need to put after it.
        /// We put this dummy operation 
        /// </summary>
        /// <param name="id"></param>
        public void LogEnterRootMethod(int id)
        {
            this.Operations.Push(new Method(id));
            // The no-op root action is the sentinel that stops FinalizeOperation from unwinding
            // past the method.
            _actionsOnUnpredictJumps.Push(new FinalizeAction(PredictProbeConsts.ActionNames.RootMethod, () => { }));
        }

        /// <summary>
        /// Create a new MethodBody(Include all the variables that would be created under the next "{" : local variables, arg's etc.) and push it to the Operation stack. 
        /// </summary>
        /// <param name="id"></param>
        public void LogEnterMethod(int id)
        {
            Operations.Push(new MethodBody(id, Operations.Peek()));
            _actionsOnUnpredictJumps.Push(new FinalizeAction(PredictProbeConsts.ActionNames.Method, () => LogExitMethod(true)));
        }

        /// <summary>
        /// pop the operations until the next method jump. 
        /// </summary>
        public void LogExitMethod(bool fromFinalizer = false)
        {
            // Returns without popping while a loop scope is on top; the MethodBody stays open
            // until the loop finalizers run.
            if (Operations.Peek() is Method node && node.IsRoot)
                return;
            if (Operations.Peek() is MethodBody)
            {
                AddOperation(Operations.Pop());
                if(!fromFinalizer)
                    _actionsOnUnpredictJumps.Pop();
            }
            else if (Operations.Peek() is LoopIteration || Operations.Peek() is LoopState)
                return;
            else
                throw new InvalidOperationException("Invalid context");
        }

        public void AddOperation(OperationMetadata operation)
        {
            if (Operations.Count == 0)
                throw new InvalidOperationException("Operation must be added to container");
            //we skip all the proabes when we have 'catch' clause to minimize the value of the _tryCatchLevel only to variables that placed in the marked position.
            //In the description of thr Variable class we explained the logic of extra variables adding in the current operation scope.
            if (_skipAll && _tryCatchLevel == 0)
                return;
            Operations.Peek().Operations.Add(operation);
        }

    }
}
