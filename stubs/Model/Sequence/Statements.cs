// Stand-in for the host platform's sequence statements: expressions, blocks, branches, loops and tasks.
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.VeriStand.Data;

namespace NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi
{
    public enum ErrorAction
    {
        ContinueSequence,
        AbortSequence,
        StopSequence
    }

    public abstract class Statement : BaseNode
    {
    }

    public class Expression : Statement
    {
        private string expressionString = string.Empty;

        public Expression()
        {
        }

        public Expression(string expressionString)
        {
            this.expressionString = expressionString;
        }

        [PropertyUIDisplay("Expression")]
        public string ExpressionString
        {
            get => expressionString;
            set => Set(ref expressionString, value);
        }

        public override string ToString() => ExpressionString;

        // The signatures of a built-in function: its parameter names, and per signature one value per parameter then the return value.
        public static void GetOperatorSignatures(string op, out string[] argTypes, out DataValue[][] ranges)
        {
            string[] parameters = Intellisense.BuiltInFunctions.Parameters[op];
            argTypes = parameters;
            ranges = new[] { parameters.Select(p => (DataValue)new DoubleValue()).Append(new DoubleValue()).ToArray() };
        }
    }

    public class Block : Statement
    {
        private string name = string.Empty;

        [PropertyUIDisplay("Name")]
        public string Name
        {
            get => name;
            set => Set(ref name, value);
        }

        protected override bool AcceptsChild(Type childType) => typeof(Statement).IsAssignableFrom(childType);
    }

    // Children: TestExpression, IfTrue, IfFalse.
    public class IfElse : Statement
    {
        public IfElse()
        {
            AppendChild(new Expression());
            AppendChild(new Block());
            AppendChild(new Block());
        }

        [PropertyUIDisplay("Test Expression", "ExpressionString")]
        public Expression TestExpression => ChildAt<Expression>(0);

        public Block IfTrue => ChildAt<Block>(1);

        public Block IfFalse => ChildAt<Block>(2);
    }

    // Children: TestExpression, Cases, Default.
    public class Switch : Statement
    {
        public Switch()
        {
            AppendChild(new Expression());
            AppendChild(new Cases());
            AppendChild(new Block { Name = "Default" });
        }

        [PropertyUIDisplay("Test Expression", "ExpressionString")]
        public Expression TestExpression => ChildAt<Expression>(0);

        public Cases Cases => ChildAt<Cases>(1);

        public Block Default => ChildAt<Block>(2);
    }

    // The list of a switch's cases.
    public class Cases : BaseNode
    {
        protected override bool AcceptsChild(Type childType) => typeof(CaseStatement).IsAssignableFrom(childType);
    }

    // Children: Body, then what a subclass adds.
    public class CodeSection : BaseNode
    {
        public CodeSection()
        {
            AppendChild(new Block());
        }

        public Block Body => ChildAt<Block>(0);
    }

    public class CleanUp : CodeSection
    {
    }

    // Children: Body, CaseValue.
    public class CaseStatement : CodeSection
    {
        public CaseStatement()
        {
            AppendChild(new Expression());
        }

        [PropertyUIDisplay("Case Value", "ExpressionString")]
        public Expression CaseValue => ChildAt<Expression>(1);
    }

    public class Task : CodeSection
    {
        private string taskName = string.Empty;

        [PropertyUIDisplay("Task Name")]
        public string TaskName
        {
            get => taskName;
            set => Set(ref taskName, value);
        }
    }

    public class Multitask : Statement
    {
        protected override bool AcceptsChild(Type childType) => typeof(Task).IsAssignableFrom(childType);
    }

    public class StopTask : Statement
    {
        private string taskName = string.Empty;

        [PropertyUIDisplay("Task Name")]
        public string TaskName
        {
            get => taskName;
            set => Set(ref taskName, value);
        }
    }

    public class Comment : Statement
    {
        private string text = string.Empty;

        [PropertyUIDisplay("Comment"), MultilineString]
        public string Text
        {
            get => text;
            set => Set(ref text, value);
        }
    }

    public class GenerateError : Statement
    {
        private int code;
        private ErrorAction action;

        [PropertyUIDisplay("Error Code")]
        public int Code
        {
            get => code;
            set => Set(ref code, value);
        }

        [PropertyUIDisplay("Error Action")]
        public ErrorAction Action
        {
            get => action;
            set => Set(ref action, value);
        }
    }

    // Children: Body, then the loop's expression.
    public abstract class AbstractLoop : Statement
    {
        private bool autoYield = true;

        protected AbstractLoop()
        {
            AppendChild(new Block());
            AppendChild(new Expression());
        }

        protected AbstractLoop(Expression expression, bool autoYield) : this()
        {
            ReplaceChild(Children[1], expression);
            this.autoYield = autoYield;
        }

        public Block Body => ChildAt<Block>(0);

        [PropertyUIDisplay("Auto Yield")]
        public bool AutoYield
        {
            get => autoYield;
            set => Set(ref autoYield, value);
        }

        protected Expression LoopExpression => ChildAt<Expression>(1);
    }

    public abstract class VariableLoop : AbstractLoop
    {
        private string loopVariable = string.Empty;

        protected VariableLoop()
        {
        }

        protected VariableLoop(string loopVariable, Expression expression, bool autoYield) : base(expression, autoYield)
        {
            this.loopVariable = loopVariable;
        }

        [PropertyUIDisplay("Loop Variable")]
        public string LoopVariable
        {
            get => loopVariable;
            set => Set(ref loopVariable, value);
        }
    }

    public class ForLoop : VariableLoop
    {
        public ForLoop()
        {
        }

        public ForLoop(string loopVariable, Expression iterations, bool autoYield) : base(loopVariable, iterations, autoYield)
        {
        }

        [PropertyUIDisplay("Iterations", "ExpressionString")]
        public Expression Iterations => LoopExpression;
    }

    public class ForEachLoop : VariableLoop
    {
        [PropertyUIDisplay("Array Expression", "ExpressionString")]
        public Expression ArrayExpression => LoopExpression;
    }

    public class WhileLoop : AbstractLoop
    {
        public WhileLoop()
        {
        }

        public WhileLoop(Expression loopTest, bool autoYield) : base(loopTest, autoYield)
        {
        }

        [PropertyUIDisplay("Loop Test", "ExpressionString")]
        public Expression LoopTest => LoopExpression;
    }

    public class DoWhileLoop : AbstractLoop
    {
        public DoWhileLoop()
        {
        }

        public DoWhileLoop(Expression loopTest, bool autoYield) : base(loopTest, autoYield)
        {
        }

        [PropertyUIDisplay("Loop Test", "ExpressionString")]
        public Expression LoopTest => LoopExpression;
    }
}
