/*
 * Folds constant integer arithmetic for a 32-bit integer constant. The conversion methods
 * re-express its value as a narrower, wider, unsigned or floating-point constant and tag the
 * result with a ValueKind; the checked ones throw OverflowException when the value does not fit.
 * The Deferred conversions pick a 64-bit or a 32-bit conversion from the current platform's
 * pointer size. Each binary operation first dereferences an indirect operand, then folds two
 * 32-bit constants directly, hands a deferred operand to DeferredValue, and throws
 * InvalidOperandException for anything else.
 */
namespace ArithmeticFolding
{
    using System;

    internal partial class ConstantFolder
    {
        private partial class IntConstant : NumericValueBase
        {
            public override IntConstant ToInt16Value()
            {
                // The checked cast reads the unsigned view, so 40000 exceeds Int16's 32767 and
                // throws OverflowException. A negative value seen as unsigned is large, so it
                // throws too.
                return new IntConstant((Int32)checked((Int16)Operand.Unsigned), ValueKind.Int16);
            }

            public override IntConstant ToInt32Value()
            {
                return new IntConstant(Operand.Signed, ValueKind.Int32);
            }

            public override IntConstant ToInt32Checked()
            {
                // Throws OverflowException when the unsigned view is above Int32.MaxValue, for
                // example 3000000000.
                return new IntConstant(checked((Int32)Operand.Unsigned), ValueKind.Int32);
            }

            public override LongConstant ToInt64Value()
            {
                // Sign-extends the signed view, while ToInt64FromUnsigned below zero-extends the
                // unsigned view, so the two disagree only for negative values.
                return new LongConstant((Int64)Operand.Signed, ValueKind.Int64);
            }

            public override LongConstant ToInt64FromUnsigned()
            {
                return new LongConstant((Int64)Operand.Unsigned, ValueKind.Int64);
            }

            public override IntConstant ToInt32FromByte()
            {
                // The checked Byte cast accepts 0 through 255 only: 255 passes, while 256 or -1
                // throws OverflowException. The result keeps ValueKind.Byte although it is stored
                // as an IntConstant.
                return new IntConstant((Int32)checked((Byte)Operand.Signed), ValueKind.Byte);
            }

            public override IntConstant ToInt32FromByteUnsigned()
            {
                return new IntConstant((Int32)checked((Byte)Operand.Unsigned), ValueKind.Byte);
            }

            public override IntConstant ToInt32FromUInt16()
            {
                // Accepts 0 through 65535 from the signed view; the next method applies the same
                // range to the unsigned view.
                return new IntConstant((Int32)checked((UInt16)Operand.Signed), ValueKind.UInt16);
            }

            public override IntConstant ToInt32FromUInt16Unsigned()
            {
                return new IntConstant((Int32)checked((UInt16)Operand.Unsigned), ValueKind.UInt16);
            }

            public override IntConstant ToUInt32Checked()
            {
                // A negative signed value, such as -1, throws OverflowException here rather than
                // wrapping to 4294967295 as ToUInt32Value would.
                return new IntConstant(checked((UInt32)Operand.Signed), ValueKind.UInt32);
            }

            public override IntConstant ToUInt32Value()
            {
                return new IntConstant((UInt32)Operand.Unsigned, ValueKind.UInt32);
            }

            public override LongConstant ToUInt64Checked()
            {
                // Same rule as ToUInt32Checked: any negative signed view throws OverflowException
                // before widening to 64 bits.
                return new LongConstant(checked((UInt64)Operand.Signed), ValueKind.UInt64);
            }

            public override LongConstant ToUInt64Value()
            {
                return new LongConstant((UInt64)Operand.Unsigned, ValueKind.UInt64);
            }

            public override RealConstant ToSingleValue()
            {
                // Single holds 24 bits of mantissa, so large values round, and 16777217 becomes
                // 16777216.
                return new RealConstant((Single)Operand.Signed);
            }

            public override RealConstant ToDoubleValue()
            {
                return new RealConstant((Double)Operand.Signed);
            }

            public override RealConstant ToDoubleFromUnsigned()
            {
                // Converts from the unsigned view, so a bit pattern that the signed path reads as
                // -1 gives a large positive double instead.
                return new RealConstant((Double)Operand.Unsigned);
            }

            public override DeferredValue ToDeferredInt64Source()
            {
                // A pointer size of 8 selects the 64-bit conversion. Any other size takes the
                // 32-bit conversion and widens its signed result to Int64.
                if (PlatformInfo.GetPointerSize(PlatformInfo.Current) == 8)
                {
                    return new DeferredValue(ToInt64Source().Operand.Signed);
                }

                return new DeferredValue((Int64)ToInt32Source().Operand.Signed);
            }

            public override DeferredValue ToDeferredUInt64Source()
            {
                if (PlatformInfo.GetPointerSize(PlatformInfo.Current) == 8)
                {
                    return new DeferredValue(ToUInt64Source().Operand.Unsigned);
                }

                return new DeferredValue((UInt64)ToUInt32Source().Operand.Unsigned);
            }

            public override DeferredValue ToDeferredInt64Value()
            {
                if (PlatformInfo.GetPointerSize(PlatformInfo.Current) == 8)
                {
                    return new DeferredValue(ToInt64Value().Operand.Signed);
                }

                return new DeferredValue((Int64)ToInt32Value().Operand.Signed);
            }

            public override DeferredValue ToDeferredUInt64Value()
            {
                // Both branches go through checked unsigned conversions of the signed view, so a
                // negative constant throws OverflowException whatever the pointer size.
                if (PlatformInfo.GetPointerSize(PlatformInfo.Current) == 8)
                {
                    return new DeferredValue(ToUInt64Checked().Operand.Unsigned);
                }

                return new DeferredValue((UInt64)ToUInt32Checked().Operand.Unsigned);
            }

            public override DeferredValue ToDeferredInt64Operand()
            {
                // The two branches differ on large unsigned values. With 8-byte pointers,
                // 3000000000 zero-extends unchanged, but the 32-bit path's ToInt32Checked throws
                // OverflowException for it.
                if (PlatformInfo.GetPointerSize(PlatformInfo.Current) == 8)
                {
                    return new DeferredValue(ToInt64FromUnsigned().Operand.Signed);
                }

                return new DeferredValue((Int64)ToInt32Checked().Operand.Signed);
            }

            public override DeferredValue ToDeferredUInt64Operand()
            {
                // Neither branch is checked, so the unsigned view passes through as-is and is only
                // widened.
                if (PlatformInfo.GetPointerSize(PlatformInfo.Current) == 8)
                {
                    return new DeferredValue(ToUInt64Value().Operand.Unsigned);
                }

                return new DeferredValue((UInt64)ToUInt32Value().Operand.Unsigned);
            }

            public override ExpressionValue Negate()
            {
                ValueKind valueKind = Kind;
                // Kinds treated as signed negate the signed view. Every other kind is widened from
                // the unsigned view to Int64, negated, and truncated back to 32 bits.
                switch (valueKind)
                {
                    case ValueKind.Pointer:
                    case ValueKind.NativeInt:
                    case ValueKind.Int32:
                    case ValueKind.Int16:
                    case ValueKind.SByte:
                        return new IntConstant(-Operand.Signed);
                }

                // Example: an unsigned view of 4000000000 gives -4000000000 as Int64, which
                // truncates to 294967296 as Int32.
                return new IntConstant(unchecked((Int32)(-(Int64)Operand.Unsigned)));
            }

            public override ExpressionValue Add(ExpressionValue a)
            {
                // An indirect operand is resolved to its value before its kind is tested, so the
                // tests below apply to the dereferenced value.
                if (a.IsIndirect())
                {
                    a = a.Dereference();
                }

                // The cast requires every value for which IsInt32 holds to be an IntConstant; any
                // other type would throw InvalidCastException.
                if (a.IsInt32())
                {
                    // Wraps on overflow: Int32.MaxValue + 1 gives Int32.MinValue. AddChecked below
                    // throws OverflowException for the same input.
                    return new IntConstant(unchecked(Operand.Signed + ((IntConstant)a).Operand.Signed));
                }

                if (a.IsDeferred())
                {
                    // Addition commutes, so the deferred operand can be the receiver and this
                    // constant its argument.
                    return ((DeferredValue)a).Add(this);
                }

                throw new InvalidOperandException();
            }

            public override ExpressionValue AddChecked(ExpressionValue a)
            {
                if (a.IsIndirect())
                {
                    a = a.Dereference();
                }

                if (a.IsInt32())
                {
                    return new IntConstant(checked(Operand.Signed + ((IntConstant)a).Operand.Signed));
                }

                if (a.IsDeferred())
                {
                    return ((DeferredValue)a).AddChecked(this);
                }

                throw new InvalidOperandException();
            }

            public override ExpressionValue AddUnsigned(ExpressionValue a)
            {
                if (a.IsIndirect())
                {
                    a = a.Dereference();
                }

                if (a.IsInt32())
                {
                    // The addition is checked and unsigned, so 4294967295 + 1 throws
                    // OverflowException instead of wrapping to 0.
                    return new IntConstant(checked(Operand.Unsigned + ((IntConstant)a).Operand.Unsigned));
                }

                if (a.IsDeferred())
                {
                    return ((DeferredValue)a).AddUnsigned(this);
                }

                throw new InvalidOperandException();
            }

            public override ExpressionValue Subtract(ExpressionValue a)
            {
                if (a.IsIndirect())
                {
                    a = a.Dereference();
                }

                if (a.IsInt32())
                {
                    return new IntConstant(unchecked(Operand.Signed - ((IntConstant)a).Operand.Signed));
                }

                if (a.IsDeferred())
                {
                    // This constant is the left operand. Handing it to the deferred value needs
                    // the Reverse variant so the order of subtraction is kept, computing this
                    // minus the deferred value.
                    return ((DeferredValue)a).ReverseSubtract(this);
                }

                throw new InvalidOperandException();
            }

            public override ExpressionValue SubtractChecked(ExpressionValue a)
            {
                if (a.IsIndirect())
                {
                    a = a.Dereference();
                }

                if (a.IsInt32())
                {
                    return new IntConstant(checked(Operand.Signed - ((IntConstant)a).Operand.Signed));
                }

                if (a.IsDeferred())
                {
                    return ((DeferredValue)a).ReverseSubtractChecked(this);
                }

                throw new InvalidOperandException();
            }

            public override ExpressionValue SubtractUnsigned(ExpressionValue a)
            {
                if (a.IsIndirect())
                {
                    a = a.Dereference();
                }

                if (a.IsInt32())
                {
                    // A checked unsigned difference throws whenever the right value is larger, so
                    // 1 - 2 throws OverflowException.
                    return new IntConstant(checked(Operand.Unsigned - ((IntConstant)a).Operand.Unsigned));
                }

                if (a.IsDeferred())
                {
                    return ((DeferredValue)a).ReverseSubtractUnsigned(this);
                }

                throw new InvalidOperandException();
            }

            public override ExpressionValue Multiply(ExpressionValue a)
            {
                if (a.IsIndirect())
                {
                    a = a.Dereference();
                }

                if (a.IsInt32())
                {
                    return new IntConstant(unchecked(Operand.Signed * ((IntConstant)a).Operand.Signed));
                }

                if (a.IsDeferred())
                {
                    return ((DeferredValue)a).Multiply(this);
                }

                throw new InvalidOperandException();
            }

            public override ExpressionValue MultiplyChecked(ExpressionValue a)
            {
                if (a.IsIndirect())
                {
                    a = a.Dereference();
                }

                if (a.IsInt32())
                {
                    return new IntConstant(checked(Operand.Signed * ((IntConstant)a).Operand.Signed));
                }

                if (a.IsDeferred())
                {
                    return ((DeferredValue)a).MultiplyChecked(this);
                }

                throw new InvalidOperandException();
            }

            public override ExpressionValue MultiplyUnsigned(ExpressionValue a)
            {
                if (a.IsIndirect())
                {
                    a = a.Dereference();
                }

                if (a.IsInt32())
                {
                    // Checked unsigned product: 65536 * 65536 exceeds 32 bits and throws
                    // OverflowException.
                    return new IntConstant(checked(Operand.Unsigned * ((IntConstant)a).Operand.Unsigned));
                }

                if (a.IsDeferred())
                {
                    return ((DeferredValue)a).MultiplyUnsigned(this);
                }

                throw new InvalidOperandException();
            }

            public override ExpressionValue Divide(ExpressionValue a)
            {
                if (a.IsIndirect())
                {
                    a = a.Dereference();
                }

                if (a.IsInt32())
                {
                    // Integer division truncates toward zero, so -7 / 2 gives -3. A zero divisor
                    // throws DivideByZeroException even though the expression is unchecked.
                    return new IntConstant(unchecked(Operand.Signed / ((IntConstant)a).Operand.Signed));
                }

                if (a.IsDeferred())
                {
                    // Division does not commute, so ReverseDivide makes this constant the dividend
                    // and the deferred value the divisor.
                    return ((DeferredValue)a).ReverseDivide(this);
                }

                throw new InvalidOperandException();
            }

            public override ExpressionValue DivideUnsigned(ExpressionValue a)
            {
                if (a.IsIndirect())
                {
                    a = a.Dereference();
                }

                if (a.IsInt32())
                {
                    // Divides the unsigned views, so a bit pattern that is -1 signed divided by 2
                    // gives 2147483647 rather than 0.
                    return new IntConstant(unchecked(Operand.Unsigned / ((IntConstant)a).Operand.Unsigned));
                }

                if (a.IsDeferred())
                {
                    return ((DeferredValue)a).ReverseDivideUnsigned(this);
                }

                throw new InvalidOperandException();
            }

            public override ExpressionValue Remainder(ExpressionValue a)
            {
                if (a.IsIndirect())
                {
                    a = a.Dereference();
                }

                if (a.IsInt32())
                {
                    // The remainder takes the sign of the dividend, so -7 % 2 gives -1, and a zero
                    // divisor throws DivideByZeroException.
                    return new IntConstant(unchecked(Operand.Signed % ((IntConstant)a).Operand.Signed));
                }

                if (a.IsDeferred())
                {
                    return ((DeferredValue)a).ReverseRemainder(this);
                }

                throw new InvalidOperandException();
            }

            public override ExpressionValue RemainderUnsigned(ExpressionValue a)
            {
                if (a.IsIndirect())
                {
                    a = a.Dereference();
                }

                if (a.IsInt32())
                {
                    // Unsigned remainder of the same bit patterns: 4294967289 % 2 gives 1, with no
                    // sign involved.
                    return new IntConstant(unchecked(Operand.Unsigned % ((IntConstant)a).Operand.Unsigned));
                }

                if (a.IsDeferred())
                {
                    return ((DeferredValue)a).ReverseRemainderUnsigned(this);
                }

                throw new InvalidOperandException();
            }

            public override ExpressionValue BitwiseAnd(ExpressionValue a)
            {
                if (a.IsIndirect())
                {
                    a = a.Dereference();
                }

                if (a.IsInt32())
                {
                    return new IntConstant(unchecked(Operand.Signed & ((IntConstant)a).Operand.Signed));
                }

                if (a.IsDeferred())
                {
                    // The bitwise operations commute, so the deferred value is called directly,
                    // with no Reverse variant.
                    return ((DeferredValue)a).BitwiseAnd(this);
                }

                throw new InvalidOperandException();
            }

            public override ExpressionValue BitwiseOr(ExpressionValue a)
            {
                if (a.IsIndirect())
                {
                    a = a.Dereference();
                }

                if (a.IsInt32())
                {
                    return new IntConstant(unchecked(Operand.Signed | ((IntConstant)a).Operand.Signed));
                }

                if (a.IsDeferred())
                {
                    return ((DeferredValue)a).BitwiseOr(this);
                }

                throw new InvalidOperandException();
            }

            public override ExpressionValue OnesComplement()
            {
                // Flips every bit of the signed view, so 5 becomes -6, and 0 becomes -1.
                return new IntConstant(~Operand.Signed);
            }

            public override ExpressionValue ExclusiveOr(ExpressionValue a)
            {
                if (a.IsIndirect())
                {
                    a = a.Dereference();
                }

                if (a.IsInt32())
                {
                    return new IntConstant(unchecked(Operand.Signed ^ ((IntConstant)a).Operand.Signed));
                }

                if (a.IsDeferred())
                {
                    return ((DeferredValue)a).ExclusiveOr(this);
                }

                throw new InvalidOperandException();
            }

            public override ExpressionValue ShiftLeft(ExpressionValue a)
            {
                if (a.IsIndirect())
                {
                    a = a.Dereference();
                }

                if (a.IsInt32())
                {
                    // C# keeps only the low five bits of a 32-bit shift count, so a count of 33
                    // shifts by 1 and a count of 32 leaves the value unchanged.
                    return new IntConstant(unchecked(Operand.Signed << ((IntConstant)a).Operand.Signed));
                }

                if (a.IsDeferred())
                {
                    // Shifts do not commute; ReverseShiftLeft keeps this constant as the value
                    // being shifted and the deferred value as the count.
                    return ((DeferredValue)a).ReverseShiftLeft(this);
                }

                throw new InvalidOperandException();
            }

            public override ExpressionValue ShiftRight(ExpressionValue a)
            {
                if (a.IsIndirect())
                {
                    a = a.Dereference();
                }

                if (a.IsInt32())
                {
                    // An arithmetic shift copies the sign bit, so -8 >> 1 gives -4.
                    return new IntConstant(unchecked(Operand.Signed >> ((IntConstant)a).Operand.Signed));
                }

                if (a.IsDeferred())
                {
                    return ((DeferredValue)a).ReverseShiftRight(this);
                }

                throw new InvalidOperandException();
            }

            public override ExpressionValue ShiftRightUnsigned(ExpressionValue a)
            {
                if (a.IsIndirect())
                {
                    a = a.Dereference();
                }

                if (a.IsInt32())
                {
                    // Shifting the unsigned view fills the vacated high bits with zeros, so a
                    // pattern that is -8 signed, shifted right by 1, gives 2147483644. The count
                    // is still read from the signed view.
                    return new IntConstant(unchecked(Operand.Unsigned >> ((IntConstant)a).Operand.Signed));
                }

                if (a.IsDeferred())
                {
                    // As with the other shifts, the Reverse call keeps this constant as the
                    // shifted value when the count is deferred.
                    return ((DeferredValue)a).ReverseShiftRightUnsigned(this);
                }

                throw new InvalidOperandException();
            }
        }
    }
}
