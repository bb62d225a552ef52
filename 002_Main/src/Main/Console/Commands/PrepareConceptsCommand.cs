/*
 * Console command that prepares each listed raw concept resource as a square PNG file under
 * Assets/Resources/Concepts. It goes one code at a time and awaits each before starting the next.
 * For every code, the streamed output names the concept first and writes done after it.
 */
using Telmetra.Thronedream.View.Services;
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;

namespace Telmetra.Thronedream.Main.Console.Commands
{
    internal class PrepareConceptsCommand : ConsoleCommand
    {
        /// <summary>
        /// Used as both the width and the height of every prepared image.
        /// </summary>
        private const int Dimension = 512;

        private readonly IConceptPreparationService ConceptPreparationService;

        // The codes of the event effect concepts, and the fallback for outcomes without one
        private readonly List<string> Codes = new()
        {
            "alliance", "ambush", "bounty", "caravan", "complication", "crowd", "debt", "decay",
            "desertion", "devestation", "dissent", "fall", "fortification", "harvest", "inspiration",
            "obstacle", "opportunity", "reconstruction", "requisition", "resilience", "restoration",
            "sacrifice", "scandal", "setback", "shortage", "strike", "surrender", "treasury", "tribute",
            "wound", "fallback",
        };

        public PrepareConceptsCommand(IServiceProvider serviceProvider) : base("PrepareConcepts", false, null)
        {
            ConceptPreparationService = serviceProvider.GetRequiredService<IConceptPreparationService>();
        }

        public override async IAsyncEnumerable<string> Execute(string[] args)
        {
            yield return "Preparing concepts...";

            // Each code fills both the source resource path and the output file name, so a code
            // must match its raw resource name. A failure in one preparation ends the enumeration
            // and leaves later codes unprepared.
            foreach (var code in Codes)
            {
                yield return $"\nconcept_{code}... ";
                await ConceptPreparationService.PrepareConceptAsync(
                    $"resource:RawConcepts/concept_{code}",
                    $"Assets\\Resources\\Concepts\\concept_{code}.png",
                    Dimension,
                    Dimension);
                yield return "done";
            }

            yield return "\nConcepts prepared!";
        }
    }
}
