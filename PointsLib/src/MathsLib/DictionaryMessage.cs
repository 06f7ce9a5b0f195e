/*
 * Defines the three messages a dictionary mailbox understands: one shared Die instance, AskValue
 * carrying a key plus the channel that receives an optional value, and SetValue carrying a key and
 * a value. Every message constructor is internal, so code outside the assembly builds messages
 * only through Die, NewAskValue and NewSetValue. Tag numbers the cases 0, 1 and 2. The equality
 * methods check that tag first and then compare each case's two fields, and hashing seeds with the
 * case number before mixing in the fields. Debugger views and the two string methods render a
 * message with F# structured printing.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Reflection;

namespace MathsLib {
    /// <summary>
    /// Base for the three message cases; its internal constructor stops code outside this assembly
    /// from declaring further subclasses.
    /// </summary>
    [Serializable, System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto), System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}"), CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class DictionaryMessage<a, b> : System.IEquatable<MathsLib.DictionaryMessage<a, b>>, System.Collections.IStructuralEquatable {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly MathsLib.DictionaryMessage<a, b> _unique_Die = new MathsLib.DictionaryMessage<a, b>.DieMessage();

        [System.Diagnostics.DebuggerNonUserCode]
        internal DictionaryMessage() {
        }

        [System.Diagnostics.DebuggerNonUserCode, System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public static MathsLib.DictionaryMessage<a, b> Die {
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            get {
                return MathsLib.DictionaryMessage<a, b>._unique_Die;
            }
        }

        /// <summary>
        /// The Is properties test the runtime case type, so for each of the three cases exactly one
        /// of them is true.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode, System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsDie {
            [System.Diagnostics.DebuggerNonUserCode]
            get {
                return this is MathsLib.DictionaryMessage<a, b>.DieMessage;
            }
        }

        [System.Diagnostics.DebuggerNonUserCode, System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsAskValue {
            [System.Diagnostics.DebuggerNonUserCode]
            get {
                return this is MathsLib.DictionaryMessage<a, b>.AskValue;
            }
        }

        [System.Diagnostics.DebuggerNonUserCode, System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsSetValue {
            [System.Diagnostics.DebuggerNonUserCode]
            get {
                return this is MathsLib.DictionaryMessage<a, b>.SetValue;
            }
        }

        /// <summary>
        /// Case number used by the equality methods: SetValue gives 2, AskValue gives 1, and
        /// anything else, which here is DieMessage, falls back to 0; these match the case indexes
        /// in the factory and property mappings.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode, System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public int Tag {
            [System.Diagnostics.DebuggerNonUserCode]
            get {
                if (this is MathsLib.DictionaryMessage<a, b>.SetValue)
                {
                    return 2;
                }
                if (this is MathsLib.DictionaryMessage<a, b>.AskValue)
                {
                    return 1;
                }
                return 0;
            }
        }

        /// <summary>
        /// Request for the value stored under Item1; the receiver answers through Item2, and
        /// DictionaryMailBox.AskValue blocks until it does.
        /// </summary>
        [Serializable, System.Runtime.CompilerServices.SpecialName, System.Diagnostics.DebuggerTypeProxy(typeof(MathsLib.DictionaryMessage<,>.AskValueDebugView)), System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class AskValue : MathsLib.DictionaryMessage<a, b> {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly a item1;
            /// <summary>
            /// Reply channel created for this one request by PostAndReply; it takes Some value or
            /// None.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly FSharpAsyncReplyChannel<FSharpOption<b>> item2;

            [System.Diagnostics.DebuggerNonUserCode]
            internal AskValue(a item1, FSharpAsyncReplyChannel<FSharpOption<b>> item2) {
                this.item1 = item1;
                this.item2 = item2;
            }

            [System.Diagnostics.DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public a Item1 {
                [System.Diagnostics.DebuggerNonUserCode]
                get {
                    return this.item1;
                }
            }

            [System.Diagnostics.DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.Field, 1, 1)]
            public FSharpAsyncReplyChannel<FSharpOption<b>> Item2 {
                [System.Diagnostics.DebuggerNonUserCode]
                get {
                    return this.item2;
                }
            }
        }

        /// <summary>
        /// Case with no payload; internal, so code outside the assembly can only reach the shared
        /// instance through Die.
        /// </summary>
        [Serializable, System.Runtime.CompilerServices.SpecialName, System.Diagnostics.DebuggerTypeProxy(typeof(MathsLib.DictionaryMessage<,>.DieDebugView)), System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        internal class DieMessage : MathsLib.DictionaryMessage<a, b> {
            [System.Diagnostics.DebuggerNonUserCode]
            internal DieMessage() {
            }
        }

        /// <summary>
        /// Instruction to store Item2 under Item1; it has no reply channel, so the sender is not
        /// told when or whether it was applied.
        /// </summary>
        [Serializable, System.Runtime.CompilerServices.SpecialName, System.Diagnostics.DebuggerTypeProxy(typeof(MathsLib.DictionaryMessage<,>.SetValueDebugView)), System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class SetValue : MathsLib.DictionaryMessage<a, b> {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly a item1;
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly b item2;

            [System.Diagnostics.DebuggerNonUserCode]
            internal SetValue(a item1, b item2) {
                this.item1 = item1;
                this.item2 = item2;
            }

            [System.Diagnostics.DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.Field, 2, 0)]
            public a Item1 {
                [System.Diagnostics.DebuggerNonUserCode]
                get {
                    return this.item1;
                }
            }

            [System.Diagnostics.DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.Field, 2, 1)]
            public b Item2 {
                [System.Diagnostics.DebuggerNonUserCode]
                get {
                    return this.item2;
                }
            }
        }

        /// <summary>
        /// Debugger proxies named by the DebuggerTypeProxy attributes above: each wraps one case
        /// and shows its fields as Item1 and Item2, while DieDebugView shows nothing because Die
        /// has no fields.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        internal class DieDebugView {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal MathsLib.DictionaryMessage<a, b>.DieMessage _obj;

            [System.Diagnostics.DebuggerNonUserCode]
            public DieDebugView(MathsLib.DictionaryMessage<a, b>.DieMessage obj) {
                this._obj = obj;
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal class AskValueDebugView {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal MathsLib.DictionaryMessage<a, b>.AskValue _obj;

            [System.Diagnostics.DebuggerNonUserCode]
            public AskValueDebugView(MathsLib.DictionaryMessage<a, b>.AskValue obj) {
                this._obj = obj;
            }

            [System.Diagnostics.DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public a Item1 {
                [System.Diagnostics.DebuggerNonUserCode]
                get {
                    return this._obj.item1;
                }
            }

            [System.Diagnostics.DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.Field, 1, 1)]
            public FSharpAsyncReplyChannel<FSharpOption<b>> Item2 {
                [System.Diagnostics.DebuggerNonUserCode]
                get {
                    return this._obj.item2;
                }
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal class SetValueDebugView {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal MathsLib.DictionaryMessage<a, b>.SetValue _obj;

            [System.Diagnostics.DebuggerNonUserCode]
            public SetValueDebugView(MathsLib.DictionaryMessage<a, b>.SetValue obj) {
                this._obj = obj;
            }

            [System.Diagnostics.DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.Field, 2, 0)]
            public a Item1 {
                [System.Diagnostics.DebuggerNonUserCode]
                get {
                    return this._obj.item1;
                }
            }

            [System.Diagnostics.DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.Field, 2, 1)]
            public b Item2 {
                [System.Diagnostics.DebuggerNonUserCode]
                get {
                    return this._obj.item2;
                }
            }
        }

        /// <summary>
        /// Hashes with the given comparer: Die hashes to 0, and each data case starts from its case
        /// number, then folds in Item2 and then Item1, each step adding a fixed constant, the field
        /// hash and the shifted running hash. Example for SetValue: after seeding with 2, the first
        /// step adds 2&lt;&lt;6 = 128 and 2&gt;&gt;2 = 0, giving constant + hash(Item2) + 128. The
        /// sums wrap on overflow in an unchecked context.
        /// </summary>
        public int GetHashCode(System.Collections.IEqualityComparer comp) {
            int result;
            if (this != null)
            {
                int hash = 0;

                if (this is MathsLib.DictionaryMessage<a, b>.AskValue)
                {
                    MathsLib.DictionaryMessage<a, b>.AskValue askValue = (MathsLib.DictionaryMessage<a, b>.AskValue)this;
                    // Seeding with the case number keeps an AskValue and a SetValue whose fields
                    // hash alike from producing the same sum, since the first step adds 64 for one
                    // and 128 for the other.
                    hash = 1;
                    // Item2 is the reply channel, so two requests for the same key hash
                    // differently whenever their channels hash differently.
                    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpAsyncReplyChannel<FSharpOption<b>>>(comp, askValue.item2) + (hash << 6) + (hash >> 2));
                    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<a>(comp, askValue.item1) + (hash << 6) + (hash >> 2));
                    result = hash;

                }
                else if (this is MathsLib.DictionaryMessage<a, b>.SetValue)
                {
                    MathsLib.DictionaryMessage<a, b>.SetValue setValue = (MathsLib.DictionaryMessage<a, b>.SetValue)this;
                    hash = 2;
                    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<b>(comp, setValue.item2) + (hash << 6) + (hash >> 2));
                    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<a>(comp, setValue.item1) + (hash << 6) + (hash >> 2));
                    result = hash;

                }
                else
                {
                    // Only Die reaches here, so the nested test yields 0, its Tag value.
                    result = ((this is MathsLib.DictionaryMessage<a, b>.SetValue) ? 2 : ((this is MathsLib.DictionaryMessage<a, b>.AskValue) ? 1 : 0));

                }
            }
            else
            {
                result = 0;
            }
            return result;
        }

        public sealed override int GetHashCode() {
            // Plain hashing goes through the comparer overload with F#'s generic equality
            // comparer, so both overloads agree when given that comparer.
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Equality for structural comparison: a null or non-message argument, or a different Tag,
        /// gives false; otherwise the data cases compare Item1 and then Item2 with the supplied
        /// comparer, stopping at the first mismatch.
        /// </summary>
        public bool Equals(object obj, System.Collections.IEqualityComparer comp) {
            if (this != null)
            {
                MathsLib.DictionaryMessage<a, b> other = obj as MathsLib.DictionaryMessage<a, b>;
                if (other == null)
                {
                    return false;
                }
                // Different tags mean different cases, so the casts below are reached only when
                // both sides are the same case and cannot fail.
                if (this.Tag != other.Tag)
                {
                    return false;
                }
                if (this is MathsLib.DictionaryMessage<a, b>.AskValue)
                {
                    MathsLib.DictionaryMessage<a, b>.AskValue askValue = (MathsLib.DictionaryMessage<a, b>.AskValue)this;
                    MathsLib.DictionaryMessage<a, b>.AskValue otherAskValue = (MathsLib.DictionaryMessage<a, b>.AskValue)other;
                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<a>(comp, askValue.item1, otherAskValue.item1)
                        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpAsyncReplyChannel<FSharpOption<b>>>(comp, askValue.item2, otherAskValue.item2);
                }
                if (this is MathsLib.DictionaryMessage<a, b>.SetValue)
                {
                    MathsLib.DictionaryMessage<a, b>.SetValue setValue = (MathsLib.DictionaryMessage<a, b>.SetValue)this;
                    MathsLib.DictionaryMessage<a, b>.SetValue otherSetValue = (MathsLib.DictionaryMessage<a, b>.SetValue)other;
                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<a>(comp, setValue.item1, otherSetValue.item1)
                        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<b>(comp, setValue.item2, otherSetValue.item2);
                }
                // Equal tags with neither data case means both are Die, which has no fields to
                // compare.
                return true;
            }
            return obj == null;
        }

        /// <summary>
        /// Typed equality with the same tag-then-fields order as the comparer overload, but it
        /// compares fields with F#'s generic equality instead of a supplied comparer.
        /// </summary>
        public bool Equals(MathsLib.DictionaryMessage<a, b> obj) {
            if (this != null)
            {
                if (obj == null)
                {
                    return false;
                }
                if (this.Tag != obj.Tag)
                {
                    return false;
                }
                // For AskValue the reply channels must also be equal, so two requests for the same
                // key compare equal only when their channels compare equal.
                if (this is MathsLib.DictionaryMessage<a, b>.AskValue)
                {
                    MathsLib.DictionaryMessage<a, b>.AskValue askValue = (MathsLib.DictionaryMessage<a, b>.AskValue)this;
                    MathsLib.DictionaryMessage<a, b>.AskValue otherAskValue = (MathsLib.DictionaryMessage<a, b>.AskValue)obj;
                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<a>(askValue.item1, otherAskValue.item1)
                        && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpAsyncReplyChannel<FSharpOption<b>>>(askValue.item2, otherAskValue.item2);
                }
                if (this is MathsLib.DictionaryMessage<a, b>.SetValue)
                {
                    MathsLib.DictionaryMessage<a, b>.SetValue setValue = (MathsLib.DictionaryMessage<a, b>.SetValue)this;
                    MathsLib.DictionaryMessage<a, b>.SetValue otherSetValue = (MathsLib.DictionaryMessage<a, b>.SetValue)obj;
                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<a>(setValue.item1, otherSetValue.item1)
                        && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<b>(setValue.item2, otherSetValue.item2);
                }
                return true;
            }
            return obj == null;
        }

        /// <summary>
        /// Object equality hands off to the typed overload; a null or an object of any other type
        /// is never equal.
        /// </summary>
        public sealed override bool Equals(object obj) {
            MathsLib.DictionaryMessage<a, b> other = obj as MathsLib.DictionaryMessage<a, b>;
            if (other != null)
            {
                return this.Equals(other);
            }
            return false;
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static MathsLib.DictionaryMessage<a, b> NewAskValue(a item1, FSharpAsyncReplyChannel<FSharpOption<b>> item2) {
            return new MathsLib.DictionaryMessage<a, b>.AskValue(item1, item2);
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static MathsLib.DictionaryMessage<a, b> NewSetValue(a item1, b item2) {
            return new MathsLib.DictionaryMessage<a, b>.SetValue(item1, item2);
        }

        [System.Diagnostics.DebuggerNonUserCode, System.Runtime.CompilerServices.SpecialName]
        internal object __DebugDisplay() {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<MathsLib.DictionaryMessage<a, b>, string>>(new PrintfFormat<FSharpFunc<MathsLib.DictionaryMessage<a, b>, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
        }

        public override string ToString() {
            // Uses the same structured printing as the debugger display, so ToString shows the
            // case and its fields.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<MathsLib.DictionaryMessage<a, b>, string>>(new PrintfFormat<FSharpFunc<MathsLib.DictionaryMessage<a, b>, string>, Unit, string, string, MathsLib.DictionaryMessage<a, b>>("%+A")).Invoke(this);
        }
    }
}
