/*
 * Keeps a dictionary inside an F# mailbox agent. The constructor starts the agent, and its loop
 * takes one message at a time: it answers lookups through their reply channel and stores sets, so
 * only that loop ever touches the dictionary.
 */
namespace MathsLib
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Microsoft.FSharp.Control;
    using Microsoft.FSharp.Core;

    public partial class DictionaryMailBox<a, b>
    {
        /// <summary>
        /// Starts the agent that owns the dictionary and answers the messages in the order posted.
        /// </summary>
        public DictionaryMailBox()
        {
            // The agent body is the C# Run task wrapped as an F# async, and the null gives no
            // cancellation token.
            this.processor = FSharpMailboxProcessor<DictionaryMessage<a, b>>.Start(
                FuncConvert.FromFunc<FSharpMailboxProcessor<DictionaryMessage<a, b>>, FSharpAsync<Unit>>(inbox => FSharpAsync.AwaitTask(Run(inbox))), null);
        }

        private static async Task Run(FSharpMailboxProcessor<DictionaryMessage<a, b>> inbox)
        {
            // The dictionary is local to Run, so no other code can reach it and messages never
            // race on it.
            var store = new Dictionary<a, b>();
            while (true)
            {
                // Receive with no timeout waits for the next message, and messages come out in the
                // order posted.
                DictionaryMessage<a, b> message = await FSharpAsync.StartAsTask(inbox.Receive(null), null, null);
                switch (message)
                {
                    case DictionaryMessage<a, b>.AskValue ask:
                        // A missing key replies null, which is F# None, instead of throwing.
                        ask.item2.Reply(store.TryGetValue(ask.item1, out b value) ? FSharpOption<b>.Some(value) : null);
                        break;
                    case DictionaryMessage<a, b>.SetValue set:
                        // The indexer adds a new key or overwrites the old value.
                        store[set.item1] = set.item2;
                        break;
                    default:
                        // Any other message case ends the loop and with it the agent body, so no
                        // later message is read.
                        return;
                }
            }
        }
    }
}
