/*
 * Wraps an F# mailbox processor that handles DictionaryMessage values: SetValue and Die post
 * without waiting, while AskValue posts a request with a reply channel and waits for an optional
 * value. Every method uses the processor field, which must be assigned before any call.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Reflection;

namespace MathsLib {
    [Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
    public partial class DictionaryMailBox<a, b> {
        internal FSharpMailboxProcessor<DictionaryMessage<a, b>> processor;

        public void Die() {
            processor.Post(DictionaryMessage<a, b>.Die);
        }

        public FSharpOption<b> AskValue(a key) {
            // Passing null as the timeout means None, so the call waits with no time limit.
            return this.processor.PostAndReply<FSharpOption<b>>(FSharpFunc<FSharpAsyncReplyChannel<FSharpOption<b>>, DictionaryMessage<a, b>>.FromConverter(channel => DictionaryMessage<a, b>.NewAskValue(key, channel)), null);

        }

        public void SetValue(a key, b value) {
            processor.Post(DictionaryMessage<a, b>.NewSetValue(key, value));
        }
    }
}
