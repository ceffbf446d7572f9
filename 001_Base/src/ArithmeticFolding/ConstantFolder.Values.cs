namespace ArithmeticFolding
{
    using System;

    /// <summary>
    /// The values that ConstantFolder folds, as the IL evaluation stack holds them: 32-bit and
    /// 64-bit integer constants, reals, and native-size values whose width waits on the platform.
    /// </summary>
    internal partial class ConstantFolder
    {
        /// <summary>The type that a constant was produced as.</summary>
        private enum ValueKind { SByte, Byte, Int16, UInt16, Int32, UInt32, Int64, UInt64, NativeInt, Pointer }

        /// <summary>The platform that native-size values are folded for.</summary>
        private sealed class PlatformInfo
        {
            public static PlatformInfo Current => new PlatformInfo();

            /// <summary>The size of a pointer in bytes: 8 in a 64-bit process, 4 in a 32-bit one.</summary>
            public static int GetPointerSize(PlatformInfo platform) => IntPtr.Size;
        }

        /// <summary>Thrown when an operation is given an operand that it cannot fold.</summary>
        private sealed class InvalidOperandException : Exception
        {
        }

        private abstract class ExpressionValue
        {
            /// <summary>Whether the value stands for another that is read through it.</summary>
            public virtual bool IsIndirect() => false;

            public virtual ExpressionValue Dereference() => this;

            public virtual bool IsInt32() => false;

            public virtual bool IsDeferred() => false;
        }

        /// <summary>The conversions and the arithmetic of a numeric constant.</summary>
        private abstract class NumericValueBase : ExpressionValue
        {
            public abstract IntConstant ToInt16Value();
            public abstract IntConstant ToInt32Value();
            public abstract IntConstant ToInt32Checked();
            public abstract LongConstant ToInt64Value();
            public abstract LongConstant ToInt64FromUnsigned();
            public abstract IntConstant ToInt32FromByte();
            public abstract IntConstant ToInt32FromByteUnsigned();
            public abstract IntConstant ToInt32FromUInt16();
            public abstract IntConstant ToInt32FromUInt16Unsigned();
            public abstract IntConstant ToUInt32Checked();
            public abstract IntConstant ToUInt32Value();
            public abstract LongConstant ToUInt64Checked();
            public abstract LongConstant ToUInt64Value();
            public abstract RealConstant ToSingleValue();
            public abstract RealConstant ToDoubleValue();
            public abstract RealConstant ToDoubleFromUnsigned();
            public abstract DeferredValue ToDeferredInt64Source();
            public abstract DeferredValue ToDeferredUInt64Source();
            public abstract DeferredValue ToDeferredInt64Value();
            public abstract DeferredValue ToDeferredUInt64Value();
            public abstract DeferredValue ToDeferredInt64Operand();
            public abstract DeferredValue ToDeferredUInt64Operand();
            public abstract ExpressionValue Negate();
            public abstract ExpressionValue Add(ExpressionValue a);
            public abstract ExpressionValue AddChecked(ExpressionValue a);
            public abstract ExpressionValue AddUnsigned(ExpressionValue a);
            public abstract ExpressionValue Subtract(ExpressionValue a);
            public abstract ExpressionValue SubtractChecked(ExpressionValue a);
            public abstract ExpressionValue SubtractUnsigned(ExpressionValue a);
            public abstract ExpressionValue Multiply(ExpressionValue a);
            public abstract ExpressionValue MultiplyChecked(ExpressionValue a);
            public abstract ExpressionValue MultiplyUnsigned(ExpressionValue a);
            public abstract ExpressionValue Divide(ExpressionValue a);
            public abstract ExpressionValue DivideUnsigned(ExpressionValue a);
            public abstract ExpressionValue Remainder(ExpressionValue a);
            public abstract ExpressionValue RemainderUnsigned(ExpressionValue a);
            public abstract ExpressionValue BitwiseAnd(ExpressionValue a);
            public abstract ExpressionValue BitwiseOr(ExpressionValue a);
            public abstract ExpressionValue OnesComplement();
            public abstract ExpressionValue ExclusiveOr(ExpressionValue a);
            public abstract ExpressionValue ShiftLeft(ExpressionValue a);
            public abstract ExpressionValue ShiftRight(ExpressionValue a);
            public abstract ExpressionValue ShiftRightUnsigned(ExpressionValue a);
        }

        /// <summary>A 32-bit constant, read as signed or unsigned by the operation.</summary>
        private partial class IntConstant
        {
            public struct Bits
            {
                public Int32 Signed;
                public UInt32 Unsigned => unchecked((UInt32)Signed);
            }

            public Bits Operand;

            public ValueKind Kind { get; }

            public IntConstant(Int32 value, ValueKind kind = ValueKind.Int32)
            {
                Operand.Signed = value;
                Kind = kind;
            }

            public IntConstant(UInt32 value, ValueKind kind = ValueKind.UInt32) : this(unchecked((Int32)value), kind)
            {
            }

            public override bool IsInt32() => true;

            /// <summary>The checked conversions from the source's own reading, which a 32-bit value always fits.</summary>
            public IntConstant ToInt32Source() => new IntConstant(Operand.Signed, ValueKind.Int32);

            public IntConstant ToUInt32Source() => new IntConstant(Operand.Unsigned, ValueKind.UInt32);

            public LongConstant ToInt64Source() => new LongConstant((Int64)Operand.Signed, ValueKind.Int64);

            public LongConstant ToUInt64Source() => new LongConstant((UInt64)Operand.Unsigned, ValueKind.UInt64);
        }

        /// <summary>A 64-bit constant, read as signed or unsigned.</summary>
        private sealed class LongConstant : ExpressionValue
        {
            public struct Bits
            {
                public Int64 Signed;
                public UInt64 Unsigned => unchecked((UInt64)Signed);
            }

            public Bits Operand;

            public ValueKind Kind { get; }

            public LongConstant(Int64 value, ValueKind kind)
            {
                Operand.Signed = value;
                Kind = kind;
            }

            public LongConstant(UInt64 value, ValueKind kind) : this(unchecked((Int64)value), kind)
            {
            }
        }

        private sealed class RealConstant : ExpressionValue
        {
            public Double Value { get; }

            public RealConstant(Double value) => Value = value;
        }

        /// <summary>
        /// A native-size value, held in 64 bits until the platform decides its width. An operation
        /// with a 32-bit constant gives another deferred value; the Reverse forms take the
        /// constant as the left operand.
        /// </summary>
        private sealed class DeferredValue : ExpressionValue
        {
            readonly Int64 value;

            public DeferredValue(Int64 value) => this.value = value;

            public DeferredValue(UInt64 value) => this.value = unchecked((Int64)value);

            public override bool IsDeferred() => true;

            static Int64 S(IntConstant c) => c.Operand.Signed;
            static UInt64 U(IntConstant c) => c.Operand.Unsigned;
            UInt64 Unsigned => unchecked((UInt64)value);

            public DeferredValue Add(IntConstant c) => new(unchecked(value + S(c)));
            public DeferredValue AddChecked(IntConstant c) => new(checked(value + S(c)));
            public DeferredValue AddUnsigned(IntConstant c) => new(checked(Unsigned + U(c)));
            public DeferredValue ReverseSubtract(IntConstant c) => new(unchecked(S(c) - value));
            public DeferredValue ReverseSubtractChecked(IntConstant c) => new(checked(S(c) - value));
            public DeferredValue ReverseSubtractUnsigned(IntConstant c) => new(checked(U(c) - Unsigned));
            public DeferredValue Multiply(IntConstant c) => new(unchecked(value * S(c)));
            public DeferredValue MultiplyChecked(IntConstant c) => new(checked(value * S(c)));
            public DeferredValue MultiplyUnsigned(IntConstant c) => new(checked(Unsigned * U(c)));
            public DeferredValue ReverseDivide(IntConstant c) => new(S(c) / value);
            public DeferredValue ReverseDivideUnsigned(IntConstant c) => new(U(c) / Unsigned);
            public DeferredValue ReverseRemainder(IntConstant c) => new(S(c) % value);
            public DeferredValue ReverseRemainderUnsigned(IntConstant c) => new(U(c) % Unsigned);
            public DeferredValue BitwiseAnd(IntConstant c) => new(value & S(c));
            public DeferredValue BitwiseOr(IntConstant c) => new(value | S(c));
            public DeferredValue ExclusiveOr(IntConstant c) => new(value ^ S(c));
            /// <summary>A shift of a 32-bit constant by a native-size count: the count's low five bits count.</summary>
            public DeferredValue ReverseShiftLeft(IntConstant c) => new((Int64)(c.Operand.Signed << (int)value));
            public DeferredValue ReverseShiftRight(IntConstant c) => new((Int64)(c.Operand.Signed >> (int)value));
            public DeferredValue ReverseShiftRightUnsigned(IntConstant c) => new((UInt64)(c.Operand.Unsigned >> (int)value));
        }
    }
}
