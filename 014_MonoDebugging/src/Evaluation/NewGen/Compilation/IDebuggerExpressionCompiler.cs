namespace Mono.Debugging.Evaluation.NewGen.Compilation
{
    /// <summary>
    /// Represents an instance capabale of compiling expressions within given <typeparamref name="TContext"/>
    /// for eventual evaluation within debuggee.
    /// </summary>
    /// <typeparam name="TContext">
    /// Evaluation context type
    /// </typeparam>
    public interface IDebuggerExpressionCompiler<in TContext>
        where TContext : EvaluationContext
    {
        /// <summary>
        /// Returns true if the instance can be used as a compilation machinery for
        /// specified evaluation context <paramref name="context"/>.
        ///
        /// Some known scenarios when false is returned:
        /// <list type="bullet">
        /// <item>The runtime doesn't support the feature of evaluating source code expressions
        /// (i.e. Mono's breakpoints in libmonodbgi.so);</item>
        /// <item>Current evaluation context cannot be reconstructed from debuggee custom
        /// debugging information / metadata (in this case a more strict instance of the compiler will
        /// be able to compile expression within such evaluation context, i.e. with full
        /// icalls into the debuggee);</item>
        /// <item>Specific implementation of the compiler cannot work in the debugger process (in this case
        /// a more powerful instance of the compiler will be used, i.e. Rlsyn expression compiler) </item>
        /// </list> 
        /// </summary>
        /// <param name="context">
        /// Current evaluation context
        /// </param>
        bool CanCompile(TContext context, FrameStateForCompilation frameState);

        /// <summary>
        /// Compiles expression <paramref name="exp"/> for evaluation within evaluation
        /// context <paramref name="ctx"/>.
        /// </summary>
        /// <param name="ctx">
        /// Evaluation context
        /// </param>
        /// <param name="exp">
        /// Expression to compile
        /// </param>
        /// <returns>
        /// An instance of <see cref="ICompilationResult"/> which contains MVID and TOKEN
        /// of the emitted managed method (which matches currect living evaluation context)
        /// which contains IL corresponding to the expression that needs to be evaluated.
        /// </returns>
        /// <exception cref="CompilationException">
        /// Thrown if <paramref name="exp"/> contains an error which prevented the expression from successfull
        /// compilation.
        ///
        /// Expected use, in debugger, of the compiler instance of this type:
        /// <code>
        /// IDebuggerExpressionCompiler&lt;TContext&gt; compiler;
        /// ICompilationResult result;
        /// if (compiler.CanCompile(context, frame)
        /// {
        ///     result = compiler.CompileInEvaluationContext(context, frame, exp);
        /// }
        /// else if (_secondaryCompiler.CanCompile(context, frame)
        /// {
        ///     result = _secondaryCompiler.CompileInEvaluationContext(context, frame, exp);
        /// }
        /// </code>
        /// And then, once the instance of RunTimeExpressionCodeRun is available, it can be executed as:
        /// <code>
        /// var codeRun = new RunTimeExpressionCodeRun(result);
        /// return _runtimeEvaluator.EvaluateExpression(ctx, codeRun);
        /// </code>
        /// </exception>
        /// <remarks>
        /// <see cref="CompilationException.CodeLinePointer"/> property of the thrown instance
        /// of <see cref="CompilationException"/> returns inclusive position [0,n) relative to
        /// the begining of the source code of expression.
        /// </remarks>
        ICompilationResult CompileExpression(TContext ctx,
            FrameStateForCompilation frameStateForCompilation,
            string exp);
    }
}
