/*
 * Turns one source file, together with the files it includes, into a single generated class,
 * returned in an MqlTranslation with warnings and the source line behind each emitted line.
 * TranslateFile runs a fixed pipeline: read the file and inline includes, capture input comments,
 * strip comments, expand macro templates, normalize declarations and by-reference overloads, and
 * pull out class blocks. It then walks the remaining text line by line through TranslateLine's
 * chain of regex rewrites. The helpers share state through thread-static fields, above all the
 * name sets and lineMap. Each helper therefore assumes TranslateFile has already filled the state
 * it reads.
 */
namespace Charting {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using App;
    using Resources;

    /// <summary>
    /// The public members are IncludeFolder and the two TranslateFile overloads. Every other member
    /// is a private helper that runs in the order TranslateFile calls it and shares state through
    /// the thread-static fields below.
    /// </summary>
    public static class MqlTranslator {
        /// <summary>
        /// A regex alternation of type keywords. Each keyword matches as written, so any word
        /// boundaries must come from the pattern it is placed in.
        /// </summary>
        private const string NumericTypesPattern = "int|long|double|bool|datetime|color|short|char|uchar|float|uint|ulong|ushort";
        private const string StashMarkerPattern = "\u0001\\d+\u0001";
        /// <summary>
        /// An identifier: a letter or underscore followed by word characters, so `_x1` matches and
        /// `1x` does not start a match.
        /// </summary>
        private const string IdentifierPattern = "[A-Za-z_]\\w*";
        /// <summary>
        /// Matches a parenthesized group nested at most three levels deep: `(a(b(c)))` matches as a
        /// whole, while a fourth inner level stops the match.
        /// </summary>
        private const string NestedParenPattern = "\\((?:[^()]|\\((?:[^()]|\\([^()]*\\))*\\))*\\)";

        /// <summary>
        /// Per-thread state shared by the helpers during one translation. ThreadStatic gives each
        /// thread its own copy, so translations on different threads do not see each other's sets,
        /// while the static methods on one thread all read and write the same ones. inputComments
        /// maps an input name to comment text captured before comments are stripped.
        /// </summary>
        [ThreadStatic] private static Dictionary<string, string> inputComments;
        /// <summary>
        /// ScanGlobals fills these three sets and ClassifyOperand reads them. globalValues is
        /// consulted only for names already in globalVariables.
        /// </summary>
        [ThreadStatic] private static HashSet<string> globalVariables;
        [ThreadStatic] private static HashSet<string> globalValues;
        [ThreadStatic] private static HashSet<string> classTypes;
        /// <summary>
        /// BeginFunction resets these sets for each function and ScanLocalDeclarations grows them
        /// line by line. A name sits in at most one of the two, because each add removes the name
        /// from the other set.
        /// </summary>
        [ThreadStatic] private static HashSet<string> localObjects;
        [ThreadStatic] private static HashSet<string> localValues;
        /// <summary>
        /// userTypes holds names captured by the GetString2631 pattern from the macro-expanded
        /// text. It drives NewInstance and NameFilter.ReplaceableNames, and it seeds trackedTypes.
        /// </summary>
        [ThreadStatic] private static HashSet<string> userTypes;
        /// <summary>
        /// trackedTypes starts as a copy of userTypes. trackedVariables is the file-wide set of
        /// names declared with a tracked type.
        /// </summary>
        [ThreadStatic] private static HashSet<string> trackedTypes;
        [ThreadStatic] private static HashSet<string> trackedVariables;
        /// <summary>
        /// Per-function overrides of trackedVariables. IsForcedName checks localTracked first, then
        /// localUntracked, then the file-wide set, so a local declaration shadows a global name.
        /// </summary>
        [ThreadStatic] private static HashSet<string> localTracked;
        [ThreadStatic] private static HashSet<string> localUntracked;
        /// <summary>
        /// True while the current function's return type is a tracked type; RewriteActiveBlock
        /// rewrites only while it is set.
        /// </summary>
        [ThreadStatic] private static bool returnsTrackedType;
        /// <summary>
        /// Flag pair for WrapBlock. A function header sets openScopePending, which is cleared once
        /// the opening brace gets the scope text. scopeOpen then stays true until the line that
        /// brings the depth back to zero gets the closing text.
        /// </summary>
        [ThreadStatic] private static bool openScopePending;
        [ThreadStatic] private static bool scopeOpen;
        /// <summary>
        /// Set only while ParseClassBody translates a field, so NewInstance emits the plain
        /// construction form for class fields.
        /// </summary>
        [ThreadStatic] private static bool suppressScopes;
        /// <summary>
        /// Incremented before each use in RewriteOverloadCalls. The first temporary on a thread
        /// gets suffix 1, and numbers keep rising for later files on the same thread.
        /// </summary>
        [ThreadStatic] private static int tempCounter;
        /// <summary>
        /// Set once per file from the GetString2632 pattern. While it is false, WrapBlock is not
        /// called and NewInstance returns the plain form.
        /// </summary>
        [ThreadStatic] private static bool usesScopes;
        /// <summary>
        /// True while lines inside a function or method body are translated. NewInstance and
        /// RewriteTrackedCall switch to their scoped forms only then.
        /// </summary>
        [ThreadStatic] private static bool inFunctionBody;
        /// <summary>
        /// Top-level variable names that NewInstance saw with a scoped user type, in first-seen
        /// order and without duplicates. The footer lists them in reverse.
        /// </summary>
        [ThreadStatic] private static List<string> scopedNames;
        /// <summary>
        /// lineMap[i] is the original source line for line i + 1 of the working text.
        /// InlineIncludes builds it, ExpandMacros extends it for appended expansions, and MapLine
        /// reads it.
        /// </summary>
        [ThreadStatic] private static int[] lineMap;

        /// <summary>
        /// Return type names that make a top-level line a function header; names in userTypes are
        /// accepted as well.
        /// </summary>
        private static readonly HashSet<string> ReturnTypes = new HashSet<string>() { StringTable.GetString2557(), StringTable.GetString2558(), StringTable.GetString2567(), StringTable.GetString2566(), StringTable.GetString2569(), StringTable.GetString2560(), StringTable.GetString2561(), StringTable.GetString2559(), StringTable.GetString2562(), StringTable.GetString2563(), StringTable.GetString2564(), StringTable.GetString2565(), StringTable.GetString2568(), StringTable.GetString2570(), StringTable.GetString2571() };
        /// <summary>
        /// Function names whose headers get the GetString2644 prefix in TranslateFile.
        /// </summary>
        private static readonly HashSet<string> EventHandlers = new HashSet<string>() { StringTable.GetString2648(), StringTable.GetString2880(), StringTable.GetString2881(), StringTable.GetString2882(), StringTable.GetString2883(), StringTable.GetString2703(), StringTable.GetString2884() };

        /// <summary>
        /// Callees whose result ClassifyOperand treats as an object operand (class 2), so a
        /// comparison that involves such a call is rewritten.
        /// </summary>
        private static readonly HashSet<string> ReferenceFunctions = new HashSet<string>() {
            StringTable.GetString0(), StringTable.GetString2514(), StringTable.GetString2885(), StringTable.GetString2886(), StringTable.GetString2887(), StringTable.GetString2888(), StringTable.GetString2889(), StringTable.GetString2890(), StringTable.GetString2891(), StringTable.GetString2892(),
            StringTable.GetString2893(), StringTable.GetString2894(), StringTable.GetString2895(), StringTable.GetString2896(), StringTable.GetString2897(), StringTable.GetString2898(), StringTable.GetString2899(), StringTable.GetString2900(), StringTable.GetString2901(), StringTable.GetString2902(),
            StringTable.GetString2903(), StringTable.GetString2904(), StringTable.GetString2905(), StringTable.GetString2906(), StringTable.GetString2907(), StringTable.GetString2908(), StringTable.GetString2909(), StringTable.GetString2910(), StringTable.GetString2911(), StringTable.GetString2912(),
            StringTable.GetString2913(), StringTable.GetString2914(), StringTable.GetString2915(), StringTable.GetString2916(), StringTable.GetString2917(), StringTable.GetString2918(), StringTable.GetString2919(), StringTable.GetString2920(), StringTable.GetString2921(), StringTable.GetString2922(),
            StringTable.GetString2923(), StringTable.GetString2924()
        };

        /// <summary>
        /// Operand fragment used on both sides of ComparisonRegex. WrapOperands reads the regex's
        /// groups 1 and 3 as the operands and group 2 as the operator.
        /// </summary>
        private static readonly string OperandPattern = StringTable.GetString2925();
        private static readonly Regex ComparisonRegex = new Regex(StringTable.GetString2926() + OperandPattern + StringTable.GetString2927() + OperandPattern + StringTable.GetString2928());
        /// <summary>
        /// Header of a macro template. Group 1 holds the comma-separated parameter declarations,
        /// which ExpandMacros reduces to names.
        /// </summary>
        private static readonly Regex MacroRegex = new Regex(StringTable.GetString2929());
        /// <summary>
        /// Path prefixes of angled includes that InlineIncludes leaves in place without looking for
        /// a file.
        /// </summary>
        private static readonly string[] SystemIncludes = new string[] { StringTable.GetString2930(), StringTable.GetString2931(), StringTable.GetString2932(), StringTable.GetString2933(), StringTable.GetString2934(), StringTable.GetString2935(), StringTable.GetString2936(), StringTable.GetString420(),
                                                                         StringTable.GetString2937(), StringTable.GetString2938(), StringTable.GetString2939(), StringTable.GetString2940() };
        /// <summary>
        /// Group 1 is the opening delimiter, compared with GetString1323 to recognise angled
        /// includes; group 2 is the path.
        /// </summary>
        private static readonly Regex IncludeRegex = new Regex(StringTable.GetString2941());
        /// <summary>
        /// Same pattern as GetString2635, which TranslateFile uses to untrack names file-wide.
        /// CollectTrackedNames uses this instance for the per-function version of the same rule.
        /// </summary>
        private static readonly Regex DeclarationRegex = new Regex(StringTable.GetString2635());
        /// <summary>
        /// Type names that ClassifyOperand treats as non-object (class 0). SignatureRewriter marks
        /// parameters of these types as value parameters whose call arguments need rewriting.
        /// </summary>
        private static readonly HashSet<string> ValueTypes = new HashSet<string>() {
            StringTable.GetString2558(), StringTable.GetString2560(), StringTable.GetString2567(), StringTable.GetString2566(), StringTable.GetString2569(), StringTable.GetString2570(), StringTable.GetString2571(), StringTable.GetString2562(), StringTable.GetString2564(), StringTable.GetString2565(),
            StringTable.GetString2568(), StringTable.GetString2559(), StringTable.GetString2561(), StringTable.GetString2563(), StringTable.GetString2572(), StringTable.GetString2573()
        };
        /// <summary>
        /// Names excluded from operand classification, from overload signature rewriting and from
        /// the macro type map.
        /// </summary>
        private static readonly HashSet<string> ReservedTypes = new HashSet<string>() {
            StringTable.GetString2523(), StringTable.GetString2526(), StringTable.GetString2525(), StringTable.GetString2528(), StringTable.GetString2533(), StringTable.GetString2551(), StringTable.GetString2524(), StringTable.GetString2534(), StringTable.GetString2535(), StringTable.GetString2529(), StringTable.GetString2527()
        };
        /// <summary>
        /// Function signature pattern. RewriteSignature reads group 1 as the return type, group 3
        /// as the name and group 4 as the parameter list.
        /// </summary>
        private static readonly Regex SignatureRegex = new Regex(StringTable.GetString2942());
        /// <summary>
        /// Maps the kind text that follows the GetString890 prefix in a member name to the mapped
        /// name of the generated member. AddMember drops a prefixed member whose kind is not a key
        /// here, and BuildAccessors branches on the same keys.
        /// </summary>
        private static readonly Dictionary<string, string> AccessorKinds = new Dictionary<string, string>() {
            { StringTable.GetString550(), StringTable.GetString2943() }, { StringTable.GetString239(), StringTable.GetString2944() }, { StringTable.GetString1086(), StringTable.GetString2945() }, { StringTable.GetString318(), StringTable.GetString2946() },
            { StringTable.GetString794(), StringTable.GetString2947() }, { StringTable.GetString2831(), StringTable.GetString2948() }, { StringTable.GetString2832(), StringTable.GetString2949() }, { StringTable.GetString1323(), StringTable.GetString2950() },
            { StringTable.GetString1159(), StringTable.GetString2951() }, { StringTable.GetString2833(), StringTable.GetString2952() }, { StringTable.GetString2834(), StringTable.GetString2953() }, { StringTable.GetString1435(), StringTable.GetString2954() },
            { StringTable.GetString2839(), StringTable.GetString2955() }, { StringTable.GetString2455(), StringTable.GetString2956() }, { StringTable.GetString2851(), StringTable.GetString2957() }, { StringTable.GetString2835(), StringTable.GetString2958() },
            { StringTable.GetString609(), StringTable.GetString2959() }, { StringTable.GetString2836(), StringTable.GetString2960() }, { StringTable.GetString2961(), StringTable.GetString2962() }, { StringTable.GetString2963(), StringTable.GetString2964() },
            { StringTable.GetString2965(), StringTable.GetString2966() }, { StringTable.GetString2967(), StringTable.GetString2968() }, { StringTable.GetString2842(), StringTable.GetString2969() }, { StringTable.GetString2843(), StringTable.GetString2970() },
            { StringTable.GetString2837(), StringTable.GetString2971() }, { StringTable.GetString2838(), StringTable.GetString2972() }, { StringTable.GetString2844(), StringTable.GetString2973() }, { StringTable.GetString2845(), StringTable.GetString2974() }
        };

        /// <summary>
        /// Kind 4 picks one subfolder under the experts folder and any other kind picks the other;
        /// both paths end in the same GetString1375 folder.
        /// </summary>
        public static string IncludeFolder(int kind) {
            return Path.Combine(ExpertCompiler.ExpertsFolder(), kind == 4 ? StringTable.GetString1370() : StringTable.GetString1369(), StringTable.GetString1375());
        }

        /// <summary>
        /// Non-library translation, the same as passing library false.
        /// </summary>
        public static MqlTranslation TranslateFile(string path, int kind) {
            return TranslateFile(path, kind, false);
        }

        /// <summary>
        /// Runs the whole pipeline for one file on the calling thread's state and returns the
        /// result with warnings, recorded source lines and generated text. A ParseException from
        /// ProcessDirective, or a file error from ReadSource, propagates to the caller.
        /// </summary>
        public static MqlTranslation TranslateFile(string path, int kind, bool library) {
            OutputWriter writer = new OutputWriter();
            string fileName = Path.GetFileName(path);
            writer.Result = new MqlTranslation(fileName);
            string source = ReadSource(path);
            List<string> sourceLines = new List<string>();
            List<int> sourceLineNumbers = new List<int>();
            // Includes are inlined recursively. The root file is seeded into visited, so a file
            // that includes itself is not inlined again. parentLine -1 makes each top-level line
            // map to its own position.
            InlineIncludes(source.Replace(StringTable.GetString327(), StringTable.GetString453()).Replace(StringTable.GetString2396(), StringTable.GetString453()).Split('\n'), Path.GetDirectoryName(Path.GetFullPath(path)), kind, new HashSet<string>(StringComparer.OrdinalIgnoreCase) { Path.GetFullPath(path) }, 0, writer.Result.Warnings, sourceLines, sourceLineNumbers, -1);
            source = string.Join(StringTable.GetString453(), sourceLines.ToArray());
            // From here on, line i + 1 of source maps to lineMap[i], which points into the
            // original file even for inlined lines.
            lineMap = sourceLineNumbers.ToArray();
            inputComments = new Dictionary<string, string>();
            // This scan runs before StripComments, so comment text is still present. A later match
            // for the same name overwrites an earlier one.
            foreach (Match comment in Regex.Matches(source, StringTable.GetString2630())) {
                inputComments[comment.Groups[1].Value] = comment.Groups[2].Value;
            }

            // StripComments keeps every newline, so line positions still agree with lineMap.
            source = StripComments(source).Replace(StringTable.GetString327(), StringTable.GetString453()).Replace(StringTable.GetString2396(), StringTable.GetString453());
            // ExpandMacros may append generated definitions after the text, and it extends lineMap
            // to cover them.
            source = ExpandMacros(source);

            userTypes = new HashSet<string>(Regex.Matches(source, StringTable.GetString2631()).Cast<Match>().Select(m => m.Groups[1].Value));
            usesScopes = Regex.IsMatch(source, StringTable.GetString2632());
            scopedNames = new List<string>();
            inFunctionBody = false;

            // NormalizeDeclarations depends on userTypes being set just above. Overload rewriting
            // then sees signatures that are already normalized.
            source = NormalizeDeclarations(source);
            source = RewriteOverloadCalls(source);

            // ScanGlobals must run before any TranslateLine call, because RewriteComparisons
            // returns its input unchanged while globalVariables is null.
            trackedTypes = new HashSet<string>(userTypes);
            ScanGlobals(source);
            trackedVariables = new HashSet<string>();
            localTracked = new HashSet<string>();
            localUntracked = new HashSet<string>();
            returnsTrackedType = false;
            // A name is tracked if any tracked type declares it. The two loops after that remove any
            // name that also has a declaration of another shape, so a reused name ends up
            // untracked.
            foreach (string typeName in trackedTypes) {
                foreach (Match declaration in Regex.Matches(source, StringTable.GetString2633() + Regex.Escape(typeName) + StringTable.GetString2634())) trackedVariables.Add(declaration.Groups[1].Value);
            }
            foreach (Match declaration in Regex.Matches(source, StringTable.GetString2635())) trackedVariables.Remove(declaration.Groups[1].Value);
            foreach (Match declaration in Regex.Matches(source, StringTable.GetString2636())) trackedVariables.Remove(declaration.Groups[1].Value);

            List<KeyValuePair<string, int>> classLines = new List<KeyValuePair<string, int>>();
            // Class bodies and out-of-class methods are translated into classLines here and
            // blanked in source, keeping their newlines. The line loop below therefore sees only
            // the rest, at unchanged line positions.
            source = ExtractClasses(source, kind, classLines, writer.Result.Warnings);
            string[] lines = source.Split('\n');
            List<KeyValuePair<string, int>> body = new List<KeyValuePair<string, int>>();
            List<string> inputs = new List<string>(), constants = new List<string>();
            // Statements hoisted out of function bodies. They are written at class level, ahead of
            // the class blocks.
            List<KeyValuePair<string, int>> deferred = new List<KeyValuePair<string, int>>();
            // Textual defines collected by ProcessDirective. The loop fills and uses this map in
            // one pass, so a define applies only to lines after its directive.
            Dictionary<string, string> macros = new Dictionary<string, string>();
            string copyright = StringTable.GetString18(), link = StringTable.GetString18();
            // Each flag records that one of four specific handler names was defined; each one set
            // adds its own footer line.
            bool firstHandlerSeen = false, secondHandlerSeen = false, thirdHandlerSeen = false, fourthHandlerSeen = false;
            // Net brace depth of the text seen so far; zero means top level.
            int depth = 0;
            List<KeyValuePair<string, string>> properties = new List<KeyValuePair<string, string>>();
            // Statements get the GetString2653 prefix unless this is a library without classes. A
            // library with classes still gets the prefix, plus a warning.
            bool prefixStatements = !library || classLines.Count > 0; if (library && classLines.Count > 0) writer.Result.Warnings.Add(StringTable.GetString2637());
            for (int index = 0; index < lines.Length; index++) {
                // lineNumber keeps the first line's source line even when the continuation loop
                // below merges later lines into this one.
                string raw = lines[index]; string line = raw.Trim(); int lineNumber = MapLine(index + 1);
                // Blank lines outside any block are dropped. Inside a block, an empty entry keeps
                // the output line tied to its source line.
                if (line.Length == 0) { if (depth != 0) body.Add(MakeEntry(StringTable.GetString18(), lineNumber)); continue; }
                // Directive lines are consumed at any depth; the return value of ProcessDirective
                // is not used.
                if (line.StartsWith(StringTable.GetString958())) { ProcessDirective(line, macros, constants, ref copyright, ref link, writer.Result, properties); continue; }
                // A top-level line matching GetString2638 with unclosed parentheses pulls in the
                // following trimmed lines, joined by GetString323, until ParenBalance reaches zero
                // or the text ends. index advances past each merged line. For example, `f(int a,`
                // followed by `int b) {` becomes one line with balance 0.
                if (depth == 0 && Regex.IsMatch(line, StringTable.GetString2638()) && ParenBalance(line) > 0) for (; ParenBalance(line) > 0 && index + 1 < lines.Length; index++, line = line + StringTable.GetString323() + lines[index].Trim()) ;
                // At depth zero, a line matching GetString2639 is dropped without output.
                if (depth != 0 || !Regex.IsMatch(line, StringTable.GetString2639())) {
                    // Macros are applied both to the trimmed line, used for matching, and to the
                    // raw line, used for indented body output. Each value goes through the same
                    // Replace as in ProcessDirective before it serves as a regex replacement.
                    foreach (KeyValuePair<string, string> macro in macros) line = Regex.Replace(line, StringTable.GetString2633() + Regex.Escape(macro.Key) + StringTable.GetString2633(), macro.Value.Replace(StringTable.GetString2452(), StringTable.GetString2640()));
                    foreach (KeyValuePair<string, string> macro in macros) raw = Regex.Replace(raw, StringTable.GetString2633() + Regex.Escape(macro.Key) + StringTable.GetString2633(), macro.Value.Replace(StringTable.GetString2452(), StringTable.GetString2640()));
                    if (depth == 0) {
                        // Input declarations leave the body and are gathered into inputs, which
                        // are written at class level before constants.
                        Match input = Regex.Match(line, StringTable.GetString2641());
                        if (input.Success) inputs.Add(FormatInput(input, prefixStatements));
                        else {
                            // Group 1 is the return type, group 2 the name and group 3 the
                            // parameter text. A match that ends with GetString798 is handled as an
                            // ordinary statement rather than a definition.
                            Match function = Regex.Match(line, StringTable.GetString2642());
                            if (function.Success && (ReturnTypes.Contains(function.Groups[1].Value) || (userTypes != null && userTypes.Contains(function.Groups[1].Value))) && !line.EndsWith(StringTable.GetString798())) {
                                string functionName = function.Groups[2].Value;
                                // Event handlers, and in a library the GetString2643 function, get
                                // the GetString2644 prefix.
                                string prefix = EventHandlers.Contains(functionName) || (library && functionName == StringTable.GetString2643()) ? StringTable.GetString2644() : StringTable.GetString18();
                                // These four names instead get no prefix and add a footer line.
                                // The fourth counts only with return type GetString2557, and its
                                // line is first rewritten by the GetString2649 pattern.
                                if (functionName == StringTable.GetString2645()) { firstHandlerSeen = true; prefix = StringTable.GetString18(); }
                                else if (functionName == StringTable.GetString2646()) { secondHandlerSeen = true; prefix = StringTable.GetString18(); }
                                else if (functionName == StringTable.GetString2647()) { thirdHandlerSeen = true; prefix = StringTable.GetString18(); }
                                else if (functionName == StringTable.GetString2648() && function.Groups[1].Value == StringTable.GetString2557()) { fourthHandlerSeen = true; prefix = StringTable.GetString18(); line = Regex.Replace(line, StringTable.GetString2649(), StringTable.GetString2650()); }
                                // A header matching GetString2651 starts its function with an
                                // empty return type, so returnsTrackedType is false for it.
                                BeginFunction(Regex.IsMatch(line, StringTable.GetString2651()) ? StringTable.GetString18() : function.Groups[1].Value, function.Groups[3].Value);
                                // While the header itself is translated, inFunctionBody reflects
                                // whether the header holds the GetString2652 text. After the depth
                                // update it is reset to depth > 0.
                                inFunctionBody = line.Contains(StringTable.GetString2652());
                                string header = prefix + TranslateLine(line);
                                // With scopes on, the header is wrapped with openScopePending set.
                                // If the header has no opening brace, the flag stays set and the
                                // statement branch below wraps the next top-level line.
                                if (usesScopes) { openScopePending = true; header = WrapBlock(header, depth, depth + CountBraces(line)); }
                                body.Add(MakeEntry(header, lineNumber)); depth += CountBraces(line); inFunctionBody = depth > 0; continue;
                            }
                            // A complete one-line statement (ending in GetString798 with net zero
                            // braces) gets the prefix when prefixStatements is set; other
                            // top-level lines are translated as they are.
                            string statement = (prefixStatements && line.EndsWith(StringTable.GetString798()) && CountBraces(line) == 0 ? StringTable.GetString2653() : StringTable.GetString18()) + TranslateLine(line);
                            if (usesScopes && openScopePending) statement = WrapBlock(statement, depth, depth + CountBraces(line));
                            body.Add(MakeEntry(statement, lineNumber)); depth += CountBraces(line); inFunctionBody = depth > 0;
                        }
                    } else {
                        // Inside a block, lines matching GetString2654 are hoisted: group 1 is
                        // translated into deferred, and an empty body entry keeps the line slot.
                        // Other block lines are translated from raw, which keeps their
                        // indentation.
                        Match hoisted = Regex.Match(line, StringTable.GetString2654());
                        if (hoisted.Success) { deferred.Add(MakeEntry(TranslateLine(hoisted.Groups[1].Value), lineNumber)); body.Add(MakeEntry(StringTable.GetString18(), lineNumber)); }
                        else { inFunctionBody = true; string statement = TranslateLine(raw.TrimEnd()); if (usesScopes) statement = WrapBlock(statement, depth, depth + CountBraces(line)); body.Add(MakeEntry(statement, lineNumber)); depth += CountBraces(line); if (depth == 0) inFunctionBody = false; }
                    }
                }
            }
            // Footer lines are written at class level, after the class blocks and before the body.
            List<string> footer = new List<string>();
            if (firstHandlerSeen) footer.Add(StringTable.GetString2655());
            if (secondHandlerSeen) footer.Add(StringTable.GetString2656());
            if (thirdHandlerSeen) footer.Add(StringTable.GetString2657());
            if (fourthHandlerSeen) footer.Add(StringTable.GetString2658());
            // Scoped top-level names are emitted in reverse declaration order, each wrapped in
            // GetString2869 and GetString2870.
            if (usesScopes && scopedNames.Count > 0) footer.Add(StringTable.GetString2659() + string.Join(StringTable.GetString323(), Enumerable.Reverse(scopedNames).Select(name => StringTable.GetString2869() + name + StringTable.GetString2870()).ToArray()) + StringTable.GetString2660());
            // Properties become a footer line only for libraries.
            if (library && properties.Count > 0) footer.Add(StringTable.GetString2661() + string.Join(StringTable.GetString323(), properties.Select(FormatProperty).ToArray()) + StringTable.GetString2660());

            writer.Output = new StringBuilder();
            // Every write records a source line for the output line. 0 marks generated lines that
            // have no source counterpart.
            Action<string, int> write = writer.WriteLine;
            write(StringTable.GetString1351(), 0);
            write(StringTable.GetString1352(), 0);
            write(StringTable.GetString2662(), 0);
            write(StringTable.GetString1353(), 0);
            write(StringTable.GetString2663(), 0);
            write(StringTable.GetString2664(), 0);
            write(StringTable.GetString2665(), 0);
            string[] usings = { StringTable.GetString2666(), StringTable.GetString2667(), StringTable.GetString2668(), StringTable.GetString2669(), StringTable.GetString2670(),
                                StringTable.GetString2671(), StringTable.GetString2672(), StringTable.GetString2673(), StringTable.GetString2674(), StringTable.GetString2675(),
                                StringTable.GetString2676(), StringTable.GetString2677(), StringTable.GetString2678(), StringTable.GetString2679(), StringTable.GetString2680() };
            foreach (string item in usings) write(StringTable.GetString2681() + item + StringTable.GetString2682(), 0);

            string className = MakeClassName(fileName);

            if (copyright.Length > 0 || link.Length > 0) write(StringTable.GetString2683() + Quote(copyright) + StringTable.GetString2684() + Quote(link) + StringTable.GetString2685(), 0);
            write(StringTable.GetString2686(), 0);
            // The base name depends on both library and kind: kind 4 selects one pair of names and
            // any other kind selects the other pair.
            write(StringTable.GetString1355() + className + StringTable.GetString2034() + (library ? kind == 4 ? StringTable.GetString2690() : StringTable.GetString2689() : kind == 4 ? StringTable.GetString2688() : StringTable.GetString2687()) + StringTable.GetString2691(), 0);
            // Output order is fixed: inputs, constants, hoisted statements, class blocks, footer,
            // then the translated body and a closing line. Only deferred, class and body entries
            // carry real source lines.
            foreach (string input in inputs) write(StringTable.GetString591() + input, 0);
            foreach (string constant in constants) write(StringTable.GetString591() + constant, 0);
            foreach (KeyValuePair<string, int> entry in deferred) write(StringTable.GetString591() + entry.Key, entry.Value);
            foreach (KeyValuePair<string, int> entry in classLines) write(StringTable.GetString591() + entry.Key, entry.Value);
            foreach (string entry in footer) write(StringTable.GetString591() + entry, 0);
            foreach (KeyValuePair<string, int> entry in body) write(entry.Key, entry.Value);
            write(StringTable.GetString1365(), 0);
            writer.Result.CSharpCode = writer.Output.ToString();
            return writer.Result;
        }

        private static KeyValuePair<string, int> MakeEntry(string text, int line) {
            return new KeyValuePair<string, int>(text, line);
        }

        /// <summary>
        /// Net brace count. Every brace character is counted, including braces inside literals. `}
        /// else {` gives 0 and `if (x) {` gives 1.
        /// </summary>
        private static int CountBraces(string text) {
            int balance = 0;
            foreach (char ch in text) {
                if (ch == '{') balance++;
                else if (ch == '}') balance--;
            }
            return balance;
        }

        /// <summary>
        /// Applies a fixed chain of rewrites to one line. Order matters, because each step sees the
        /// output of the previous one. RewriteComparisons runs between the literal rewrites and the
        /// declaration rewrites, and the tracked-type and user-type steps run last, only when those
        /// sets are non-empty. The line's declarations are also recorded in the local sets as a
        /// side effect, so lines must be translated in source order.
        /// </summary>
        private static string TranslateLine(string text) {
            NameFilter filter = new NameFilter();
            text = text.Replace(StringTable.GetString2692(), StringTable.GetString2693());
            text = Regex.Replace(text, StringTable.GetString2694(), StringTable.GetString18());
            text = Regex.Replace(text, StringTable.GetString2695(), StringTable.GetString2696());
            text = Regex.Replace(text, StringTable.GetString2697(), MapTypeKeyword);
            text = text.Replace(StringTable.GetString2698(), StringTable.GetString2699()).Replace(StringTable.GetString2700(), StringTable.GetString2699());
            text = Regex.Replace(text, StringTable.GetString2701(), StringTable.GetString2702());
            if (text.Contains(StringTable.GetString2703())) text = Regex.Replace(text, StringTable.GetString2704(), StringTable.GetString2705());
            text = Regex.Replace(text, StringTable.GetString2706(), StringTable.GetString2707());
            text = Regex.Replace(text, StringTable.GetString2708(), StringTable.GetString2709());
            text = Regex.Replace(text, StringTable.GetString2710(), StringTable.GetString2711());
            text = Regex.Replace(text, StringTable.GetString2712(), StringTable.GetString2713());
            text = Regex.Replace(text, StringTable.GetString2714(), StringTable.GetString2715());
            text = Regex.Replace(text, StringTable.GetString2716(), StringTable.GetString2717());
            text = Regex.Replace(text, StringTable.GetString2718(), StringTable.GetString2719());
            text = Regex.Replace(text, StringTable.GetString2720(), RewriteArrayDeclaration);
            text = Regex.Replace(text, StringTable.GetString2721(), StringTable.GetString1154());
            text = Regex.Replace(text, StringTable.GetString2722(), RewriteHexLiteral);
            text = Regex.Replace(text, StringTable.GetString2723(), StringTable.GetString2724());
            // Colour triples are folded into one integer literal by RgbToInt.
            text = Regex.Replace(text, StringTable.GetString2725(), RgbToInt);
            text = Regex.Replace(text, StringTable.GetString2726(), StringTable.GetString2727());
            text = Regex.Replace(text, StringTable.GetString2728(), StringTable.GetString2729());
            text = Regex.Replace(text, StringTable.GetString2730(), StringTable.GetString2727());
            text = Regex.Replace(text, StringTable.GetString2731(), StringTable.GetString2732());
            text = RewriteComparisons(text);
            text = Regex.Replace(text, StringTable.GetString2733(), RewriteDeclaration);
            text = Regex.Replace(text, StringTable.GetString2734(), RewriteArrayDeclarationAlt);
            text = Regex.Replace(text, StringTable.GetString2735(), StringTable.GetString2736());

            // File-wide tracked names are IsForcedName's fallback after the per-function sets.
            filter.ExcludedNames = trackedVariables;
            if (trackedTypes != null && trackedTypes.Count > 0) {
                RewriteContext context = new RewriteContext();
                context.Filter = filter;
                // Declarations on this line update localTracked and localUntracked before the
                // rewrites below test names.
                CollectTrackedNames(text);
                context.NameTest = filter.IsForcedName;
                text = Regex.Replace(text, StringTable.GetString2737(), context.RewriteTrackedCall);
                text = Regex.Replace(text, StringTable.GetString2738(), context.RewriteGroupPair);
                text = Regex.Replace(text, StringTable.GetString2739(), context.RewriteActiveBlock);
            }
            filter.ReplaceableNames = userTypes;
            if (filter.ReplaceableNames != null && filter.ReplaceableNames.Count > 0) {
                text = Regex.Replace(text, StringTable.GetString2740(), filter.RewriteNameGroup);
                text = Regex.Replace(text, StringTable.GetString2741(), filter.RewriteArgsGroup);
            }
            return text;
        }

        /// <summary>
        /// Net parenthesis count outside double-quoted text. Every `"` toggles the in-string state,
        /// with no escape handling. For `f("(", x` the quoted parenthesis is ignored and the result
        /// is 1.
        /// </summary>
        private static int ParenBalance(string text) {
            int balance = 0;
            bool inString = false;
            foreach (char ch in text) {
                if (ch == '"') inString = !inString;
                else if (!inString) {
                    if (ch == '(') balance++;
                    else if (ch == ')') balance--;
                }
            }
            return balance;
        }

        private static string ProcessDirective(string line, Dictionary<string, string> macros, List<string> constants, ref string copyright, ref string link, MqlTranslation result, List<KeyValuePair<string, string>> properties) {
            Match property = Regex.Match(line, StringTable.GetString2742());
            if (property.Success) {
                string key = property.Groups[1].Value;
                string value = property.Groups[2].Value.Trim();
                if (key == StringTable.GetString2743()) {
                    copyright = (copyright.Length > 0 ? copyright + StringTable.GetString323() : StringTable.GetString18()) + Unquote(value);
                } else if (key == StringTable.GetString2744()) {
                    link = Unquote(value);
                } else if (key.StartsWith(StringTable.GetString2745())) {
                    // Property values whose key has the GetString2745 prefix get the macros seen
                    // so far substituted before they are stored.
                    foreach (KeyValuePair<string, string> macro in macros) {
                        value = Regex.Replace(value, StringTable.GetString2633() + Regex.Escape(macro.Key) + StringTable.GetString2633(), macro.Value.Replace(StringTable.GetString2452(), StringTable.GetString2640()));
                    }
                    properties.Add(new KeyValuePair<string, string>(key, value));
                }
                return null;
            }
            if (line.StartsWith(StringTable.GetString2746())) {
                throw new ParseException(StringTable.GetString2747(), result.FileName, 0, 0);
            }
            if (line.StartsWith(StringTable.GetString2748())) {
                if (!Regex.IsMatch(line, StringTable.GetString2749())) {
                    result.Warnings.Add(StringTable.GetString2750() + line.Trim());
                }
                return null;
            }
            Match define = Regex.Match(line, StringTable.GetString2751());
            if (define.Success) {
                string name = define.Groups[1].Value;
                string value = define.Groups[2].Value.Trim();
                long integer;
                double real;
                // Integers that fit in int get the GetString2754 prefix; larger ones, such as
                // 3000000000 (above 2147483647), get GetString2753. Text that matches the integer
                // pattern but overflows long falls through to double parsing.
                if (Regex.IsMatch(value, StringTable.GetString2752()) && long.TryParse(value, out integer)) {
                    constants.Add((integer >= int.MinValue && integer <= int.MaxValue ? StringTable.GetString2754() : StringTable.GetString2753()) + name + StringTable.GetString2755() + value + StringTable.GetString798());
                } else if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out real)) {
                    // Any other number parsed with the invariant culture becomes a GetString2756
                    // constant.
                    constants.Add(StringTable.GetString2756() + name + StringTable.GetString2755() + value + StringTable.GetString798());
                } else {
                    // Anything non-numeric is kept as a textual macro; a later define with the
                    // same name replaces it.
                    macros[name] = value;
                }
            }
            return null;
        }

        private static string FormatInput(Match match) {
            return FormatInput(match, true);
        }

        /// <summary>
        /// Builds an input declaration from the input regex groups: 1 type, 2 name, 4 initializer,
        /// 6 trailing comment. The label is the trailing comment, else the comment stored in
        /// inputComments for the same name, else the name itself. The initializer passes through
        /// the GetString2721 rewrite and then TranslateLine.
        /// </summary>
        private static string FormatInput(Match match, bool prefixed) {
            string type = match.Groups[1].Value;
            string name = match.Groups[2].Value;
            string initializer = match.Groups[4].Success ? match.Groups[4].Value.Trim() : StringTable.GetString18();
            string comment = match.Groups[6].Success ? match.Groups[6].Value.Trim() : StringTable.GetString18();
            string stored;
            if (comment.Length == 0 && inputComments != null && inputComments.TryGetValue(name, out stored)) {
                comment = stored;
            }
            string label = comment.Length > 0 ? comment : name;
            string assignment = initializer.Length > 0 ? StringTable.GetString2755() + Regex.Replace(initializer, StringTable.GetString2721(), StringTable.GetString1154()) : StringTable.GetString18();
            return StringTable.GetString2757() + Quote(label) + StringTable.GetString2758() + (prefixed ? StringTable.GetString2653() : StringTable.GetString18()) + type + StringTable.GetString323() + name + TranslateLine(assignment) + StringTable.GetString798();
        }

        /// <summary>
        /// Keeps only the letters and digits of the file stem, and adds the GetString2759 prefix
        /// when the result is empty or starts with a digit. For `2-line tool.txt` the stem `2-line
        /// tool` becomes `2linetool`, which then gets the prefix.
        /// </summary>
        private static string MakeClassName(string fileName) {
            string stem = Path.GetFileNameWithoutExtension(fileName);
            StringBuilder builder = new StringBuilder();
            foreach (char ch in stem) {
                if (char.IsLetterOrDigit(ch)) builder.Append(ch);
            }
            string name = builder.ToString();
            if (name.Length == 0 || char.IsDigit(name[0])) {
                name = StringTable.GetString2759() + name;
            }
            return name;
        }

        /// <summary>
        /// Trims, then removes one leading and one trailing character when the text both starts and
        /// ends with GetString1472. A lone one-character text is left as it is.
        /// </summary>
        private static string Unquote(string text) {
            text = text.Trim();
            if (text.StartsWith(StringTable.GetString1472()) && text.EndsWith(StringTable.GetString1472()) && text.Length >= 2) {
                text = text.Substring(1, text.Length - 2);
            }
            return text;
        }

        /// <summary>
        /// Wraps the text in GetString1472 after two replacements; null is treated as empty.
        /// </summary>
        private static string Quote(string text) {
            return StringTable.GetString1472() + (text ?? StringTable.GetString18()).Replace(StringTable.GetString2760(), StringTable.GetString2761()).Replace(StringTable.GetString1472(), StringTable.GetString2762()) + StringTable.GetString1472();
        }

        private static string StripComments(string text) {
            StringBuilder builder = new StringBuilder(text.Length);
            bool inBlockComment = false;
            bool inLineComment = false;
            bool inString = false;
            bool inChar = false;
            for (int i = 0; i < text.Length; i++) {
                char ch = text[i];
                char next = i + 1 < text.Length ? text[i + 1] : '\0';
                if (inLineComment) {
                    if (ch == '\n') {
                        inLineComment = false;
                        builder.Append(ch);
                    }
                } else if (inBlockComment) {
                    if (ch == '*' && next == '/') {
                        inBlockComment = false;
                        // Skips the '/' of the closing marker.
                        i++;
                    } else if (ch == '\n') {
                        builder.Append(ch);
                    }
                } else if (inString) {
                    builder.Append(ch);
                    if (ch == '\\' && next != '\0') {
                        builder.Append(next);
                        i++;
                    } else if (ch == '"') {
                        inString = false;
                    }
                } else if (inChar) {
                    builder.Append(ch);
                    if (ch == '\\' && next != '\0') {
                        builder.Append(next);
                        i++;
                    } else if (ch == '\'') {
                        inChar = false;
                    }
                } else if (ch == '/' && next == '/') {
                    inLineComment = true;
                } else if (ch == '/' && next == '*') {
                    inBlockComment = true;
                    i++;
                } else if (ch == '"') {
                    inString = true;
                    builder.Append(ch);
                } else if (ch == '\'') {
                    inChar = true;
                    builder.Append(ch);
                } else {
                    builder.Append(ch);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Adds the declarations in text to the per-function sets. Declaration lists
        /// (GetString2763) are split at top-level commas, and each part whose type is not
        /// GetString2569 marks an object. GetString2765 matches mark values. A later classification
        /// of the same name moves it between the sets. The sets are created here if BeginFunction
        /// has not run yet.
        /// </summary>
        private static void ScanLocalDeclarations(string text) {
            if (localObjects == null) {
                localObjects = new HashSet<string>();
                localValues = new HashSet<string>();
            }
            foreach (Match list in Regex.Matches(text, StringTable.GetString2763())) {
                foreach (string part in SplitArguments(list.Groups[1].Value)) {
                    Match declaration = Regex.Match(part, StringTable.GetString2764());
                    if (declaration.Success && declaration.Groups[1].Value != StringTable.GetString2569()) {
                        localObjects.Add(declaration.Groups[1].Value);
                        localValues.Remove(declaration.Groups[1].Value);
                    }
                }
            }
            foreach (Match declaration in Regex.Matches(text, StringTable.GetString2765())) {
                localValues.Add(declaration.Groups[1].Value);
                localObjects.Remove(declaration.Groups[1].Value);
            }
        }

        /// <summary>
        /// Rebuilds the file-wide sets from the whole text: names from declaration lists, class
        /// type names, and names declared as values. ClassifyOperand combines them, and a global
        /// that is not in globalValues counts as an object.
        /// </summary>
        private static void ScanGlobals(string text) {
            globalVariables = new HashSet<string>();
            globalValues = new HashSet<string>();
            classTypes = new HashSet<string>();
            foreach (Match list in Regex.Matches(text, StringTable.GetString2766())) {
                foreach (string part in SplitArguments(list.Groups[1].Value)) {
                    Match declaration = Regex.Match(part, StringTable.GetString2764());
                    if (declaration.Success) {
                        globalVariables.Add(declaration.Groups[1].Value);
                    }
                }
            }
            foreach (Match declaration in Regex.Matches(text, StringTable.GetString2767())) {
                classTypes.Add(declaration.Groups[1].Value);
            }
            foreach (Match declaration in Regex.Matches(text, StringTable.GetString2768())) {
                globalValues.Add(declaration.Groups[1].Value);
            }
        }

        /// <summary>
        /// Classifies a comparison operand as 0 (leave alone), 1 (global value) or 2 (object).
        /// Stashed literals and the GetString2514 name are 2. Calls are 2 only for
        /// ReferenceFunctions or class types. Type names are 0. Locals are checked before globals,
        /// so they shadow them, and an unknown name is 0.
        /// </summary>
        private static int ClassifyOperand(string operand) {
            operand = operand.Trim();
            // StashLiteral writes markers that start with GetString2769, so a stashed literal
            // lands here.
            if (operand.StartsWith(StringTable.GetString2769())) {
                return 2;
            }
            Match match = Regex.Match(operand, StringTable.GetString2770());
            if (!match.Success) {
                return 0;
            }
            string name = match.Groups[1].Value;
            bool isCall = match.Groups[2].Success && match.Groups[2].Value.Length > 0;
            if (isCall) {
                if (!ReferenceFunctions.Contains(name) && (classTypes == null || !classTypes.Contains(name))) {
                    return 0;
                }
                return 2;
            }
            if (name == StringTable.GetString2514()) {
                return 2;
            }
            if (ReservedTypes.Contains(name) || ValueTypes.Contains(name) || name == StringTable.GetString2771()) {
                return 0;
            }
            // A local classification wins over a global one, so a local value that shares its name
            // with a global object gives 0.
            if (localObjects != null && localObjects.Contains(name)) {
                return 2;
            }
            if (localValues != null && localValues.Contains(name)) {
                return 0;
            }
            if (globalVariables == null || !globalVariables.Contains(name)) {
                return 0;
            }
            // A global declared without a value declaration counts as an object.
            if (globalValues == null || !globalValues.Contains(name)) {
                return 2;
            }
            return 1;
        }

        /// <summary>
        /// Wraps comparisons whose operands ClassifyOperand marks for rewriting. The text is
        /// returned unchanged until ScanGlobals has run.
        /// </summary>
        private static string RewriteComparisons(string text) {
            if (globalVariables == null) {
                return text;
            }
            // This runs even for lines without comparisons, so the declarations on every line
            // reach the local sets.
            ScanLocalDeclarations(text);
            if (text.IndexOfAny(new char[] { '<', '>' }) < 0) {
                return text;
            }
            StringStash stash = new StringStash();
            stash.Literals = new List<string>();
            // String literals matched by GetString2772 are swapped for numbered markers, so
            // operators inside them are not rewritten. RestoreLiteral puts them back by index at
            // the end.
            string result = Regex.Replace(text, StringTable.GetString2772(), stash.StashLiteral);
            // Up to four passes, stopping at the first pass with no rewrite. A comparison that
            // becomes matchable only after an earlier rewrite gets another chance.
            for (int pass = 0; pass < 4; pass++) {
                OperandRewriter rewriter = new OperandRewriter();
                rewriter.Stash = stash;
                rewriter.Changed = false;
                result = ComparisonRegex.Replace(result, rewriter.WrapOperands);
                if (!rewriter.Changed) {
                    break;
                }
            }
            return Regex.Replace(result, StringTable.GetString2773(), stash.RestoreLiteral);
        }

        /// <summary>
        /// Deletes every GetString2774 match. When nothing is left, it returns GetString1866
        /// instead, so no generated name part is empty.
        /// </summary>
        private static string SanitizeIdentifier(string text) {
            string result = Regex.Replace(text ?? StringTable.GetString18(), StringTable.GetString2774(), StringTable.GetString18());
            if (result.Length <= 0) {
                return StringTable.GetString1866();
            }
            return result;
        }

        /// <summary>
        /// Instantiates template-like macro definitions. Each definition is recorded and blanked
        /// from the text. Calls of GetString888 macros get one renamed copy per distinct argument
        /// list, and GetString2778 definitions with the same name are copied alongside.
        /// GetString2779 function templates get one copy per distinct normalized type list. Call
        /// sites are renamed to match, the copies are appended after the text, and lineMap is
        /// extended so that appended lines point at their definition.
        /// </summary>
        private static string ExpandMacros(string text) {
            CallRewriter rewriter = new CallRewriter();
            // A file without the GetString2552 text skips all of this work and keeps lineMap as it
            // is.
            if (!text.Contains(StringTable.GetString2552())) {
                return text;
            }
            rewriter.Macros = new List<MacroDefinition>();
            StringBuilder blanked = new StringBuilder(text);
            foreach (Match header in MacroRegex.Matches(text)) {
                // Parameter names come from each comma-separated part through
                // ExtractParameterName. A header with no names is not a template and stays in the
                // text.
                string[] parameterNames = header.Groups[1].Value.Split(',').Select(ExtractParameterName).Where(name => name.Length > 0).ToArray();
                if (parameterNames.Length == 0) continue;
                int headerEnd = header.Index + header.Length;
                // The body runs from the first '{' after the header to its matching '}', plus one
                // directly following ';'. The signature is the text between the header and the
                // '{'.
                int open = text.IndexOf('{', headerEnd);
                if (open < 0) continue;
                int close = FindMatchingBrace(text, open);
                if (close < 0) continue;
                int end = close;
                if (end + 1 < text.Length && text[end + 1] == ';') end++;
                string signature = text.Substring(headerEnd, open - headerEnd);
                MacroDefinition macro = new MacroDefinition();
                macro.ParameterNames = parameterNames;
                // Body keeps the signature as well as the braces, so renaming inside the copies
                // also reaches the signature.
                macro.Body = text.Substring(headerEnd, end - headerEnd + 1);
                macro.SourceLine = LineAt(text, header.Index);
                // The three signature shapes are tried in order and set Kind. A definition that
                // matches none of them is skipped and left in the text.
                Match first = Regex.Match(signature, StringTable.GetString2775());
                Match second = Regex.Match(signature, StringTable.GetString2776());
                Match third = Regex.Match(signature, StringTable.GetString2777());
                if (first.Success) {
                    macro.Kind = StringTable.GetString888();
                    macro.Name = first.Groups[1].Value;
                } else if (second.Success) {
                    macro.Kind = StringTable.GetString2778();
                    macro.Name = second.Groups[1].Value;
                } else if (third.Success) {
                    macro.Kind = StringTable.GetString2779();
                    macro.Name = third.Groups[1].Value;
                } else {
                    continue;
                }
                rewriter.Macros.Add(macro);
                // Blanking keeps newlines, so later LineAt and lineMap positions stay valid.
                for (int i = header.Index; i <= end; i++) {
                    if (blanked[i] != '\n') blanked[i] = ' ';
                }
            }
            // With no usable definitions, the original text is returned rather than the blanked
            // copy.
            if (rewriter.Macros.Count == 0) {
                return text;
            }
            text = blanked.ToString();
            List<KeyValuePair<string, int>> expansions = new List<KeyValuePair<string, int>>();
            Func<string, string[], string[], string> substitute = SubstituteParameters;
            HashSet<string> generated = new HashSet<string>();
            // Up to three passes over the text plus the copies made so far, so a template used
            // inside another template's copy is instantiated too. The loop stops early when a pass
            // adds nothing.
            for (int pass = 0; pass < 3; pass++) {
                string all = text + StringTable.GetString453() + string.Join(StringTable.GetString453(), expansions.Select(entry => entry.Key).ToArray());
                bool added = false;
                foreach (MacroDefinition macro in rewriter.Macros.Where(m => m.Kind == StringTable.GetString888())) {
                    MacroCallMatcher matcher = new MacroCallMatcher();
                    matcher.Owner = rewriter;
                    matcher.Macro = macro;
                    foreach (Match call in Regex.Matches(all, StringTable.GetString2633() + Regex.Escape(matcher.Macro.Name) + StringTable.GetString2780())) {
                        string[] arguments = call.Groups[1].Value.Split(',');
                        // A call whose argument equals one of this macro's own parameter names is
                        // skipped, so a use that has not yet been substituted produces no copy.
                        if (arguments.Any(matcher.ContainsArgument)) continue;
                        // The copy's name joins the macro name and each sanitized argument with
                        // GetString603. Two calls whose arguments sanitize to the same parts share
                        // one copy through generated.
                        string expandedName = matcher.Macro.Name + StringTable.GetString603() + string.Join(StringTable.GetString603(), arguments.Select(SanitizeIdentifier).ToArray());
                        if (!generated.Add(expandedName)) continue;
                        added = true;
                        // Inside the copy, uses of the macro name are renamed: first the ones
                        // followed by GetString2781, then any remaining matches. Parameters are
                        // substituted after that.
                        string expanded = Regex.Replace(matcher.Macro.Body, StringTable.GetString2633() + Regex.Escape(matcher.Macro.Name) + StringTable.GetString2781(), expandedName);
                        expanded = Regex.Replace(expanded, StringTable.GetString2633() + Regex.Escape(matcher.Macro.Name) + StringTable.GetString2633(), expandedName);
                        expansions.Add(new KeyValuePair<string, int>(substitute(expanded, matcher.Macro.ParameterNames, arguments), matcher.Macro.SourceLine));
                        // Separate GetString2778 definitions with the same name are copied using
                        // the same arguments; their name followed by GetString2782 becomes the
                        // copy name followed by GetString2415.
                        foreach (MacroDefinition declaration in rewriter.Macros.Where(matcher.MatchesMacroDeclaration)) {
                            string member = Regex.Replace(declaration.Body, StringTable.GetString2633() + Regex.Escape(matcher.Macro.Name) + StringTable.GetString2782(), expandedName + StringTable.GetString2415());
                            expansions.Add(new KeyValuePair<string, int>(substitute(member, declaration.ParameterNames, arguments), declaration.SourceLine));
                        }
                    }
                }
                if (!added) {
                    break;
                }
            }
            // ReplaceMacroCalls builds names the same way as the loop above, so call sites in the
            // text and in the copies match the generated names.
            Func<string, string> replaceCalls = rewriter.ReplaceMacroCalls;
            text = replaceCalls(text);
            for (int i = 0; i < expansions.Count; i++) {
                expansions[i] = new KeyValuePair<string, int>(replaceCalls(expansions[i].Key), expansions[i].Value);
            }
            string combined = text + StringTable.GetString453() + string.Join(StringTable.GetString453(), expansions.Select(entry => entry.Key).ToArray());
            // TypeByName maps declared variable names to their types across the text and the
            // copies, skipping reserved and several other type names. Later declarations overwrite
            // earlier ones. MapTypeName uses this map to infer template argument types.
            rewriter.TypeByName = new Dictionary<string, string>();
            foreach (Match declaration in Regex.Matches(combined, StringTable.GetString2783())) {
                string type = declaration.Groups[1].Value;
                if (!ReservedTypes.Contains(type) && type != StringTable.GetString2533() && type != StringTable.GetString2547() && type != StringTable.GetString2548() && type != StringTable.GetString2549() && type != StringTable.GetString1747() && type != StringTable.GetString2550()) {
                    rewriter.TypeByName[declaration.Groups[2].Value] = type;
                }
            }
            rewriter.NameLookup = rewriter.MapTypeName;
            Func<string, string> normalize = NormalizeTypeName;
            foreach (MacroDefinition macro in rewriter.Macros.Where(m => m.Kind == StringTable.GetString2779())) {
                ParameterList signature = new ParameterList();
                Match parameters = Regex.Match(macro.Body, StringTable.GetString2784());
                signature.Names = SplitArguments(parameters.Groups[1].Value);
                HashSet<string> instantiated = new HashSet<string>();
                foreach (Match call in Regex.Matches(combined, StringTable.GetString2633() + Regex.Escape(macro.Name) + StringTable.GetString2785())) {
                    string[] kinds;
                    // Explicit type arguments in group 1 are used as given; otherwise the types
                    // are inferred from the call's arguments.
                    if (call.Groups[1].Success) {
                        kinds = call.Groups[1].Value.Split(',').Select(part => part.Trim()).ToArray();
                    } else {
                        ParameterResolver resolver = new ParameterResolver();
                        resolver.Signature = signature;
                        resolver.Owner = rewriter;
                        // The argument scan starts at the last character of the call match and
                        // ends at the parenthesis that brings the count back to zero. A call
                        // without that closing parenthesis is skipped.
                        int open = call.Index + call.Length - 1;
                        int balance = 0;
                        int close = -1;
                        for (int i = open; i < combined.Length; i++) {
                            if (combined[i] == '(') {
                                balance++;
                            } else if (combined[i] == ')') {
                                balance--;
                                if (balance == 0) {
                                    close = i;
                                    break;
                                }
                            }
                        }
                        if (close < 0) continue;
                        resolver.Arguments = SplitArguments(combined.Substring(open + 1, close - open - 1));
                        // Each template parameter gets the type ResolveKind infers, or
                        // GetString2567 when nothing is found.
                        kinds = macro.ParameterNames.Select(resolver.ResolveKind).ToArray();
                    }
                    // Keys are built from the normalized types, so calls whose types differ only
                    // by aliases that NormalizeTypeName merges share one copy.
                    string key = string.Join(StringTable.GetString599(), kinds.Select(normalize).ToArray());
                    if (instantiated.Add(key)) {
                        expansions.Add(new KeyValuePair<string, int>(substitute(macro.Body, macro.ParameterNames, kinds), macro.SourceLine));
                    }
                }
                // Call sites change from the name plus GetString2786 to the name plus
                // GetString1723, in the text and in every copy. Function template copies keep the
                // macro's own name and differ only in their substituted types.
                text = Regex.Replace(text, StringTable.GetString2633() + Regex.Escape(macro.Name) + StringTable.GetString2786(), macro.Name + StringTable.GetString1723());
                for (int i = 0; i < expansions.Count; i++) {
                    expansions[i] = new KeyValuePair<string, int>(Regex.Replace(expansions[i].Key, StringTable.GetString2633() + Regex.Escape(macro.Name) + StringTable.GetString2786(), macro.Name + StringTable.GetString1723()), expansions[i].Value);
                }
            }
            // Without a lineMap, each line maps to itself. The list is padded when the text has
            // more lines than the map.
            List<int> lines = lineMap == null ? Enumerable.Range(1, text.Split('\n').Length).ToList() : new List<int>(lineMap);
            while (lines.Count < text.Split('\n').Length) {
                lines.Add(lines.Count + 1);
            }
            StringBuilder output = new StringBuilder(text);
            foreach (KeyValuePair<string, int> expansion in expansions) {
                int count = expansion.Key.Split('\n').Length;
                for (int i = 0; i < count; i++) {
                    lines.Add(expansion.Value);
                }
                output.Append('\n').Append(expansion.Key);
            }
            lineMap = lines.ToArray();
            return output.ToString();
        }

        /// <summary>
        /// Appends lines to output and their source lines to lineNumbers. Each resolvable include
        /// line is replaced by an empty line followed by the included file's lines. Nested includes
        /// recurse with depth + 1, and at depth 9 and deeper lines are copied without inlining.
        /// visited holds full paths compared ignoring case, so each file is inlined at most once
        /// per translation, which also stops include cycles.
        /// </summary>
        private static void InlineIncludes(string[] lines, string directory, int kind, HashSet<string> visited, int depth, List<string> warnings, List<string> output, List<int> lineNumbers, int parentLine) {
            // Resolved files must lie under this root; candidates outside it are treated as
            // missing.
            string root = Path.GetFullPath(Path.Combine(ExpertCompiler.ExpertsFolder(), StringTable.GetString2361()));
            for (int index = 0; index < lines.Length; index++) {
                PathPrefixMatcher matcher = new PathPrefixMatcher();
                // Inside an included file, every line takes the include directive's line, so all
                // of its lines map to the line of the top-level directive.
                int lineNumber = parentLine > 0 ? parentLine : index + 1;
                Match include = IncludeRegex.Match(lines[index]);
                if (!include.Success || depth > 8) {
                    output.Add(lines[index]);
                    lineNumbers.Add(lineNumber);
                    continue;
                }
                matcher.Path = include.Groups[2].Value.Trim().Replace('/', '\\');
                bool angled = include.Groups[1].Value == StringTable.GetString1323();
                // Angled includes under a SystemIncludes prefix stay as written and are not
                // resolved.
                if (angled && SystemIncludes.Any(matcher.StartsWithPath)) {
                    output.Add(lines[index]);
                    lineNumbers.Add(lineNumber);
                    continue;
                }
                // Quoted includes are searched beside the including file first, then in this
                // kind's include folder, then in the shared GetString1375 folder. Angled includes
                // skip the first location.
                string[] candidates = angled
                    ? new string[] { Path.Combine(IncludeFolder(kind), matcher.Path), Path.Combine(ExpertCompiler.ExpertsFolder(), StringTable.GetString1375(), matcher.Path) }
                    : new string[] { Path.Combine(directory, matcher.Path), Path.Combine(IncludeFolder(kind), matcher.Path), Path.Combine(ExpertCompiler.ExpertsFolder(), StringTable.GetString1375(), matcher.Path) };
                string found = null;
                foreach (string candidate in candidates) {
                    string full;
                    // A candidate whose path GetFullPath cannot normalize is skipped.
                    try {
                        full = Path.GetFullPath(candidate);
                    } catch {
                        continue;
                    }
                    if (full.StartsWith(root, StringComparison.OrdinalIgnoreCase) && File.Exists(full)) {
                        found = full;
                        break;
                    }
                }
                // An unresolved quoted include adds a warning, while an unresolved angled one is
                // kept silently; either way the line stays in the text.
                if (found == null) {
                    if (!angled) {
                        warnings.Add(StringTable.GetString2787() + matcher.Path);
                    }
                    output.Add(lines[index]);
                    lineNumbers.Add(lineNumber);
                } else {
                    // The empty line keeps the directive's slot. A file already in visited
                    // contributes only this empty line.
                    output.Add(StringTable.GetString18());
                    lineNumbers.Add(lineNumber);
                    if (visited.Add(found)) {
                        string[] included = ReadSource(found).Replace(StringTable.GetString327(), StringTable.GetString453()).Replace(StringTable.GetString2396(), StringTable.GetString453()).Split('\n');
                        InlineIncludes(included, Path.GetDirectoryName(found), kind, visited, depth + 1, warnings, output, lineNumbers, lineNumber);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts GetString2788 after a function's first '{' and puts GetString2789 in place of
        /// the '}' that returns the depth to zero. For a function on one line both happen at once.
        /// Otherwise openScopePending is cleared on the opening line, and scopeOpen carries the
        /// state until the closing line. Lines that need no change are returned as they are.
        /// </summary>
        private static string WrapBlock(string line, int depthBefore, int depthAfter) {
            if (openScopePending && depthBefore == 0 && depthAfter == 0) {
                int open = line.IndexOf('{');
                int close = line.LastIndexOf('}');
                if (open >= 0 && close > open) {
                    // The text between the braces is kept and the '}' itself is replaced. `void
                    // f() { x(); }` becomes the text through '{', GetString2788, ` x(); `,
                    // GetString2789 and whatever followed the '}'. If either brace is missing,
                    // openScopePending stays set.
                    line = line.Substring(0, open + 1) + StringTable.GetString2788() + line.Substring(open + 1, close - open - 1) + StringTable.GetString2789() + line.Substring(close + 1);
                    openScopePending = false;
                }
                return line;
            }
            if (openScopePending && depthBefore == 0 && depthAfter > 0) {
                int open = line.IndexOf('{');
                if (open >= 0) {
                    line = line.Substring(0, open + 1) + StringTable.GetString2788() + line.Substring(open + 1);
                    openScopePending = false;
                    scopeOpen = true;
                }
            }
            // Only the last '}' on the line is replaced, so `}}` taking the depth from 2 to 0
            // keeps its first brace.
            if (scopeOpen && depthBefore > 0 && depthAfter == 0) {
                int close = line.LastIndexOf('}');
                if (close >= 0) {
                    line = line.Substring(0, close) + StringTable.GetString2789() + line.Substring(close + 1);
                    scopeOpen = false;
                }
            }
            return line;
        }

        /// <summary>
        /// Returns the construction text for a declaration of typeName. With scopes off, while
        /// suppressScopes is set, or for types outside userTypes, it returns the plain
        /// GetString2790 form. Inside a function body it returns the GetString2791 form. At top
        /// level it returns the plain form and records the variable name once in scopedNames for
        /// the footer.
        /// </summary>
        private static string NewInstance(string typeName, string variableName) {
            if (!usesScopes || suppressScopes || userTypes == null || !userTypes.Contains(typeName)) {
                return StringTable.GetString2790() + typeName + StringTable.GetString2693();
            }
            if (inFunctionBody) {
                return StringTable.GetString2791() + typeName + StringTable.GetString2792();
            }
            if (scopedNames != null && !scopedNames.Contains(variableName)) {
                scopedNames.Add(variableName);
            }
            return StringTable.GetString2790() + typeName + StringTable.GetString2693();
        }

        /// <summary>
        /// Resets per-function state for a new function: the local object and value sets come from
        /// the parameter text. When tracked types exist, the local tracked sets and
        /// returnsTrackedType are reset as well. Callers run this before translating the header and
        /// body.
        /// </summary>
        private static void BeginFunction(string returnType, string parameters) {
            localObjects = new HashSet<string>();
            localValues = new HashSet<string>();
            ScanLocalDeclarations(parameters ?? StringTable.GetString18());
            if (trackedTypes == null || trackedTypes.Count == 0) {
                return;
            }
            localTracked = new HashSet<string>();
            localUntracked = new HashSet<string>();
            returnsTrackedType = trackedTypes.Contains((returnType ?? StringTable.GetString18()).Trim());
            CollectTrackedNames(parameters ?? StringTable.GetString18());
        }

        /// <summary>
        /// Marks names in text as locally tracked or untracked in three passes. Later passes win,
        /// so a name declared once with a tracked type and again in another shape ends up
        /// untracked, matching the file-wide rule.
        /// </summary>
        private static void CollectTrackedNames(string text) {
            if (localTracked == null) {
                localTracked = new HashSet<string>();
                localUntracked = new HashSet<string>();
            }
            foreach (string typeName in trackedTypes) {
                foreach (Match declaration in Regex.Matches(text, StringTable.GetString2633() + Regex.Escape(typeName) + StringTable.GetString2634())) {
                    localTracked.Add(declaration.Groups[1].Value);
                    localUntracked.Remove(declaration.Groups[1].Value);
                }
            }
            foreach (Match declaration in DeclarationRegex.Matches(text)) {
                localUntracked.Add(declaration.Groups[1].Value);
                localTracked.Remove(declaration.Groups[1].Value);
            }
            foreach (Match declaration in Regex.Matches(text, StringTable.GetString2636())) {
                localUntracked.Add(declaration.Groups[1].Value);
                localTracked.Remove(declaration.Groups[1].Value);
            }
        }

        /// <summary>
        /// Splits at commas outside parentheses, brackets, braces and double-quoted strings; the
        /// parts are not trimmed. `a, f(b, c), "x,y"` gives `a`, ` f(b, c)` and ` "x,y"`. Empty
        /// input gives one empty part, so `f()` counts as one argument.
        /// </summary>
        private static List<string> SplitArguments(string text) {
            List<string> parts = new List<string>();
            int depth = 0;
            int start = 0;
            bool inString = false;
            for (int i = 0; i < text.Length; i++) {
                char ch = text[i];
                // A quote preceded by a backslash does not toggle the string state.
                if (ch == '"' && (i == 0 || text[i - 1] != '\\')) {
                    inString = !inString;
                }
                if (inString) {
                    continue;
                }
                if (ch == '(' || ch == '[' || ch == '{') {
                    depth++;
                } else if (ch == ')' || ch == ']' || ch == '}') {
                    depth--;
                } else if (ch == ',' && depth == 0) {
                    parts.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(text.Substring(start));
            return parts;
        }

        /// <summary>
        /// Four regex rewrites over the whole text. The second pattern has the escaped user type
        /// names spliced in, each followed by GetString609; the splice is empty when there are no
        /// user types.
        /// </summary>
        private static string NormalizeDeclarations(string text) {
            string typeAlternatives = userTypes != null && userTypes.Count > 0 ? string.Join(StringTable.GetString609(), userTypes.Select(Regex.Escape).ToArray()) + StringTable.GetString609() : StringTable.GetString18();
            text = Regex.Replace(text, StringTable.GetString2793(), StringTable.GetString2794());
            text = Regex.Replace(text, StringTable.GetString2795() + typeAlternatives + StringTable.GetString2796(), StringTable.GetString2797());
            text = Regex.Replace(text, StringTable.GetString2798(), StringTable.GetString2799());
            text = Regex.Replace(text, StringTable.GetString2800(), StringTable.GetString2801());
            return text;
        }

        /// <summary>
        /// Rewrites signatures that have value-type parameters through SignatureRewriter, then
        /// fixes the call sites of those functions. Calls are keyed by name, GetString318 and
        /// argument count, the same key RewriteSignature records. A recorded argument matching
        /// GetString2803 only gets the GetString2804 prefix. An indexed element becomes a numbered
        /// temporary that is declared, filled and passed instead, with the call wrapped as a
        /// statement or an expression.
        /// </summary>
        private static string RewriteOverloadCalls(string text) {
            SignatureRewriter signatures = new SignatureRewriter();
            signatures.OverloadIndexes = new Dictionary<string, HashSet<int>>();
            signatures.OverloadArgs = new Dictionary<string, Dictionary<int, string>>();
            signatures.OverloadKinds = new Dictionary<string, string>();
            text = SignatureRegex.Replace(text, signatures.RewriteSignature);
            if (signatures.OverloadIndexes.Count == 0) {
                return text;
            }
            StringBuilder output = new StringBuilder();
            int copied = 0;
            Regex callRegex = new Regex(StringTable.GetString2802());
            foreach (Match call in callRegex.Matches(text)) {
                // Calls starting inside text already copied or replaced, such as calls nested in a
                // rewritten argument list, are skipped.
                if (call.Index < copied) continue;
                string name = call.Groups[1].Value;
                // The call match ends at its opening parenthesis; the scan below finds the
                // matching closer.
                int open = call.Index + call.Length - 1;
                int balance = 0;
                int close = -1;
                for (int i = open; i < text.Length; i++) {
                    if (text[i] == '(') {
                        balance++;
                    } else if (text[i] == ')') {
                        balance--;
                        if (balance == 0) {
                            close = i;
                            break;
                        }
                    }
                }
                if (close < 0) continue;
                List<string> arguments = SplitArguments(text.Substring(open + 1, close - open - 1));
                string key = name + StringTable.GetString318() + arguments.Count;
                HashSet<int> indexes;
                if (!signatures.OverloadIndexes.TryGetValue(key, out indexes)) continue;
                // A call with any argument matching GetString2879 is left unchanged.
                if (arguments.Any(argument => Regex.IsMatch(argument, StringTable.GetString2879()))) continue;
                bool changed = false;
                List<string[]> temporaries = new List<string[]>();
                foreach (int index in indexes) {
                    string argument = arguments[index].Trim();
                    if (Regex.IsMatch(argument, StringTable.GetString2803())) {
                        arguments[index] = arguments[index].Replace(argument, StringTable.GetString2804() + argument);
                        changed = true;
                    } else {
                        Match indexer = Regex.Match(argument, StringTable.GetString2805());
                        // Only a single index expression with balanced brackets qualifies; any
                        // other argument at a recorded position is left as it is.
                        if (indexer.Success && SplitArguments(indexer.Groups[2].Value).Count == 1 && indexer.Groups[2].Value.Count(ch => ch == '[') == indexer.Groups[2].Value.Count(ch => ch == ']')) {
                            // Temporaries are named GetString2806 plus the thread's next counter
                            // value, so names stay unique within a thread.
                            string temporary = StringTable.GetString2806() + (tempCounter = tempCounter + 1);
                            temporaries.Add(new string[] { indexer.Groups[1].Value, indexer.Groups[2].Value, signatures.OverloadArgs[key][index], temporary });
                            arguments[index] = StringTable.GetString2807() + temporary;
                            changed = true;
                        }
                    }
                }
                if (!changed) continue;
                string rewrittenCall = name + StringTable.GetString1723() + string.Join(StringTable.GetString599(), arguments.ToArray()) + StringTable.GetString174();
                // Without temporaries, only the argument list changes. The text up to and
                // including the '(' is copied, the new arguments are appended, and copied is set
                // to the ')', which is copied later.
                if (temporaries.Count == 0) {
                    output.Append(text, copied, open + 1 - copied).Append(string.Join(StringTable.GetString599(), arguments.ToArray()));
                    copied = close;
                } else {
                    // Whether the return type is GetString2557 decides if the temporaries and the
                    // call are wrapped as an expression or as a statement.
                    bool returnsValue = signatures.OverloadKinds[key] == StringTable.GetString2557();
                    if (temporaries.Count > 4) {
                        temporaries.RemoveRange(4, temporaries.Count - 4);
                    }
                    string replacement = (returnsValue ? StringTable.GetString2809() : StringTable.GetString2808())
                        + string.Join(StringTable.GetString333(), temporaries.Select(t => t[0] + StringTable.GetString333() + t[1]).ToArray())
                        + StringTable.GetString2810()
                        + string.Join(StringTable.GetString333(), temporaries.Select(t => StringTable.GetString2804() + t[2] + StringTable.GetString323() + t[3]).ToArray())
                        + StringTable.GetString2811()
                        + (returnsValue ? StringTable.GetString2812() + rewrittenCall + StringTable.GetString2813() : rewrittenCall + StringTable.GetString174());
                    // The replacement covers the call from its name through the ')', so copying
                    // resumes after it.
                    output.Append(text, copied, call.Index - copied).Append(replacement);
                    copied = close + 1;
                }
            }
            // Copies the tail after the last rewritten call.
            output.Append(text, copied, text.Length - copied);
            return output.ToString();
        }

        /// <summary>
        /// Translates each class block, and each method defined outside a block for a class in this
        /// file, into entries appended to output, and returns the text with those ranges blanked.
        /// Each block becomes a class header, its statements, an optional tag list, two generated
        /// member lines, accessors and a closing line, all carrying the class's source line. Blocks
        /// are found in the unblanked text, so blanking does not shift positions.
        /// </summary>
        private static string ExtractClasses(string text, int kind, List<KeyValuePair<string, int>> output, List<string> labels) {
            Regex classRegex = new Regex(StringTable.GetString2814());
            List<MqlClass> blocks = new List<MqlClass>();
            HashSet<string> blockNames = new HashSet<string>();
            StringBuilder blanked = new StringBuilder(text);
            // Classes whose base is not another class in this file get this default, which depends
            // on kind.
            string defaultBase = kind == 5 ? StringTable.GetString2815() : StringTable.GetString2688();
            foreach (Match header in classRegex.Matches(text)) {
                int open = text.IndexOf('{', header.Index);
                if (open < 0) continue;
                int close = FindMatchingBrace(text, open);
                if (close < 0) continue;
                MqlClass block = new MqlClass();
                block.ClassName = header.Groups[2].Value;
                block.BaseClassName = header.Groups[3].Success ? header.Groups[3].Value : StringTable.GetString18();
                // A block is exported when group 1 equals GetString2541.
                block.IsExported = header.Groups[1].Value == StringTable.GetString2541();
                block.Line = LineAt(text, header.Index);
                ParseClassBody(text.Substring(open + 1, close - open - 1), block.Line, block);
                blocks.Add(block);
                blockNames.Add(block.ClassName);
                int end = close;
                // A ';' directly after the closing brace is blanked together with the block.
                if (end + 1 < text.Length && text[end + 1] == ';') {
                    end++;
                }
                BlankRange(blanked, header.Index, end);
            }
            // Without classes, the text is returned unchanged and no methods are extracted.
            if (blocks.Count == 0) {
                return text;
            }
            // Out-of-class methods are matched in the unblanked text and attached to the class
            // named in group 2. Methods whose class is not in this file stay in the text.
            Regex methodRegex = new Regex(StringTable.GetString2816());
            foreach (Match method in methodRegex.Matches(text)) {
                ClassNameMatcher matcher = new ClassNameMatcher();
                matcher.Match = method;
                MqlClass owner = blocks.FirstOrDefault(matcher.NameMatches);
                if (owner == null) continue;
                // The method match ends at its opening brace.
                int open = matcher.Match.Index + matcher.Match.Length - 1;
                int close = FindMatchingBrace(text, open);
                if (close < 0) continue;
                AddMember(owner, matcher.Match.Groups[1].Value.Trim(), matcher.Match.Groups[3].Value, matcher.Match.Groups[4].Value, matcher.Match.Groups[5].Success ? matcher.Match.Groups[5].Value : StringTable.GetString18(), text.Substring(open + 1, close - open - 1), LineAt(text, matcher.Match.Index), LineAt(text, open + 1));
                BlankRange(blanked, matcher.Match.Index, close);
            }
            foreach (MqlClass block in blocks) {
                ClassEntryMatcher entryMatcher = new ClassEntryMatcher();
                entryMatcher.Block = block;
                // A base class is kept only when it is defined in this same file.
                string baseName = entryMatcher.Block.BaseClassName.Length > 0 && blockNames.Contains(entryMatcher.Block.BaseClassName) ? entryMatcher.Block.BaseClassName : defaultBase;
                output.Add(new KeyValuePair<string, int>(StringTable.GetString1355() + block.ClassName + StringTable.GetString2034() + baseName + StringTable.GetString2691(), block.Line));
                foreach (KeyValuePair<string, int> statement in block.Statements) {
                    output.Add(new KeyValuePair<string, int>(StringTable.GetString591() + statement.Key, statement.Value));
                }
                if (block.Tags.Count > 0) {
                    output.Add(new KeyValuePair<string, int>(StringTable.GetString2817() + string.Join(StringTable.GetString333(), block.Tags.Select(tag => StringTable.GetString1472() + tag + StringTable.GetString1472()).ToArray()) + StringTable.GetString2818(), block.Line));
                }
                output.Add(new KeyValuePair<string, int>(StringTable.GetString2819() + block.ClassName + StringTable.GetString2820() + block.ClassName + StringTable.GetString2821(), block.Line));
                // hasEntry is true when an entry of kind GetString1435 targets the class itself.
                // It selects between two forms of the generated line.
                bool hasEntry = block.Entries.Any(entryMatcher.IsBlockEntry);
                output.Add(new KeyValuePair<string, int>(StringTable.GetString2822() + block.ClassName + StringTable.GetString2823() + (hasEntry ? StringTable.GetString2825() : StringTable.GetString2824()) + StringTable.GetString2660(), block.Line));
                foreach (string accessor in BuildAccessors(block)) {
                    output.Add(new KeyValuePair<string, int>(StringTable.GetString591() + accessor, block.Line));
                }
                output.Add(new KeyValuePair<string, int>(StringTable.GetString1365(), block.Line));
            }
            return blanked.ToString();
        }

        /// <summary>
        /// Walks a class body item by item. Leading whitespace and GetString2826 matches are
        /// skipped, and an item ends at the first ';' or '{' outside parentheses and brackets.
        /// Braced items matching the method pattern become members through AddMember, and other
        /// braced items are skipped whole. ';' items without GetString1723 become field statements.
        /// Text after the last terminator is ignored.
        /// </summary>
        private static void ParseClassBody(string body, int firstLine, MqlClass block) {
            int position = 0;
            while (position < body.Length) {
                while (position < body.Length && char.IsWhiteSpace(body[position])) {
                    position++;
                }
                if (position >= body.Length) {
                    return;
                }
                Match skip = Regex.Match(body.Substring(position), StringTable.GetString2826());
                if (skip.Success) {
                    position += skip.Length;
                    continue;
                }
                int end = position;
                int depth = 0;
                char terminator = ' ';
                for (; end < body.Length; end++) {
                    char ch = body[end];
                    if (ch == '(' || ch == '[') {
                        depth++;
                    } else if (ch == ')' || ch == ']') {
                        depth--;
                    } else {
                        if (depth == 0 && ch == ';') {
                            terminator = ';';
                            break;
                        }
                        if (depth == 0 && ch == '{') {
                            terminator = '{';
                            break;
                        }
                    }
                }
                if (end >= body.Length) {
                    return;
                }
                string declaration = body.Substring(position, end - position).Trim();
                // Source line of the item: the class line plus the newlines before the item in
                // body.
                int line = firstLine + CountChar(body, position, '\n');
                if (terminator == '{') {
                    int close = FindMatchingBrace(body, end);
                    if (close < 0) {
                        return;
                    }
                    Match method = Regex.Match(declaration, StringTable.GetString2827(), RegexOptions.Singleline);
                    if (method.Success) {
                        AddMember(block, method.Groups[1].Value.Trim(), method.Groups[2].Value, method.Groups[3].Value, StringTable.GetString18(), body.Substring(end + 1, close - end - 1), line, firstLine + CountChar(body, end + 1, '\n'));
                    }
                    // position moves past the closing brace. A following ';' then forms an empty
                    // item, which is skipped.
                    position = close + 1;
                } else {
                    // Declarations containing GetString1723 are left out. The field names of the
                    // others are added to Tags.
                    if (declaration.Length > 0 && !declaration.Contains(StringTable.GetString1723())) {
                        foreach (Match field in Regex.Matches(declaration, StringTable.GetString2636())) {
                            block.Tags.Add(field.Groups[1].Value);
                        }
                        // suppressScopes makes NewInstance return the plain form for field
                        // initializers, and it is cleared again right after.
                        suppressScopes = true;
                        block.Statements.Add(new KeyValuePair<string, int>(StringTable.GetString2828() + TranslateLine(declaration + StringTable.GetString798()), line));
                        suppressScopes = false;
                    }
                    position = end + 1;
                }
            }
        }

        /// <summary>
        /// Returns group 1 of GetString2829, trimmed and with GetString2830 removed, or an empty
        /// string when the pattern does not match. null is treated as empty.
        /// </summary>
        private static string GetTargetName(string text) {
            Match match = Regex.Match((text ?? StringTable.GetString18()).Trim(), StringTable.GetString2829());
            if (!match.Success) {
                return StringTable.GetString18();
            }
            return match.Groups[1].Value.Replace(StringTable.GetString2830(), StringTable.GetString18()).Trim();
        }

        /// <summary>
        /// Generates accessor members from the class's Entries. defined starts with every kind and
        /// target the class already has, so the two-character branch and the pair pass skip
        /// combinations that already exist. The first pass handles each entry by its kind. The
        /// second pass adds, for each of three kind pairs, the opposite member for any target that
        /// only one side defines.
        /// </summary>
        private static IEnumerable<string> BuildAccessors(MqlClass block) {
            List<string> result = new List<string>();
            string name = block.ClassName;
            // Keys are the kind, GetString609 and the target name.
            HashSet<string> defined = new HashSet<string>(block.Entries.Select(entry => entry[0] + StringTable.GetString609() + GetTargetName(entry[3])));
            string[] simpleKinds = new string[] { StringTable.GetString550(), StringTable.GetString239(), StringTable.GetString1086(), StringTable.GetString318(), StringTable.GetString794(), StringTable.GetString2831(), StringTable.GetString2832(), StringTable.GetString1323(), StringTable.GetString1159(), StringTable.GetString2833(), StringTable.GetString2834(), StringTable.GetString2835(), StringTable.GetString609(), StringTable.GetString2836(), StringTable.GetString2837(), StringTable.GetString2838() };
            foreach (string[] entry in block.Entries) {
                string kind = entry[0];
                string mapped = entry[1];
                string returnType = entry[2];
                string target = GetTargetName(entry[3]);
                bool noTarget = entry[3].Length == 0;
                // GetString2839 entries with a target produce one member built from the return
                // type and the target.
                if (kind == StringTable.GetString2839() && !noTarget) {
                    result.Add(StringTable.GetString2828() + returnType + StringTable.GetString2840() + target + StringTable.GetString2841());
                } else if (kind != StringTable.GetString1435() && kind != StringTable.GetString2842() && kind != StringTable.GetString2843() && kind != StringTable.GetString2844() && kind != StringTable.GetString2845()) {
                    // Two-character kinds ending in GetString1435, other than the four listed,
                    // produce a member for the kind in their first character unless that kind and
                    // target already exist.
                    if (kind.EndsWith(StringTable.GetString1435()) && kind.Length == 2 && kind != StringTable.GetString2831() && kind != StringTable.GetString2832() && kind != StringTable.GetString2833() && kind != StringTable.GetString2834()) {
                        string op = kind.Substring(0, 1);
                        if (!noTarget && !defined.Contains(op + StringTable.GetString609() + target)) {
                            result.Add(StringTable.GetString2846() + name + StringTable.GetString2847() + op + StringTable.GetString1723() + name + StringTable.GetString2848() + target + StringTable.GetString2849() + mapped + StringTable.GetString2850());
                            defined.Add(op + StringTable.GetString609() + target);
                        }
                    } else if (noTarget) {
                        // Entries without a target produce a member only for these four kinds.
                        if (kind == StringTable.GetString239() || kind == StringTable.GetString550() || kind == StringTable.GetString2455() || kind == StringTable.GetString2851()) {
                            result.Add(StringTable.GetString2846() + returnType + StringTable.GetString2847() + kind + StringTable.GetString1723() + name + StringTable.GetString2852() + mapped + StringTable.GetString2853());
                        }
                    } else if (Array.IndexOf(simpleKinds, kind) >= 0) {
                        // Within simpleKinds, the GetString2831 and GetString2832 kinds share a
                        // form that inserts GetString2455 for GetString2832; every other simple
                        // kind uses the second form.
                        if (kind == StringTable.GetString2831() || kind == StringTable.GetString2832()) {
                            result.Add(StringTable.GetString2846() + returnType + StringTable.GetString2847() + kind + StringTable.GetString1723() + name + StringTable.GetString2848() + target + StringTable.GetString2854() + (kind == StringTable.GetString2831() ? StringTable.GetString18() : StringTable.GetString2455()) + StringTable.GetString2855() + mapped + StringTable.GetString2856());
                        } else {
                            result.Add(StringTable.GetString2846() + returnType + StringTable.GetString2847() + kind + StringTable.GetString1723() + name + StringTable.GetString2848() + target + StringTable.GetString2857() + mapped + StringTable.GetString2856());
                        }
                    }
                }
            }
            // For each pair, an entry on one side that has a target yields the opposite side for
            // that target when it is missing. A class with only a GetString2831 entry for target T
            // gains a GetString2832 member for T, built from the existing one.
            string[][] pairs = new string[][] { new string[] { StringTable.GetString2831(), StringTable.GetString2832() }, new string[] { StringTable.GetString1323(), StringTable.GetString1159() }, new string[] { StringTable.GetString2833(), StringTable.GetString2834() } };
            foreach (string[] pair in pairs) {
                for (int side = 0; side < 2; side++) {
                    KindMatcher matcher = new KindMatcher();
                    matcher.Kind = pair[side];
                    string opposite = pair[1 - side];
                    foreach (string[] entry in block.Entries.Where(matcher.HasKind).ToList()) {
                        string target = GetTargetName(entry[3]);
                        if (!defined.Contains(opposite + StringTable.GetString609() + target)) {
                            defined.Add(opposite + StringTable.GetString609() + target);
                            result.Add(matcher.Kind == StringTable.GetString2831() || matcher.Kind == StringTable.GetString2832()
                                ? StringTable.GetString2858() + opposite + StringTable.GetString1723() + name + StringTable.GetString2848() + target + StringTable.GetString2861() + matcher.Kind + StringTable.GetString2862()
                                : StringTable.GetString2858() + opposite + StringTable.GetString1723() + name + StringTable.GetString2848() + target + StringTable.GetString2859() + opposite + StringTable.GetString2860());
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Appends one member's statements to the block. Names with the GetString890 prefix are
        /// accessor definitions: they are recorded in Entries and renamed to GetString2864 plus the
        /// mapped name, or dropped when the kind is unknown. Names starting with GetString2851 get
        /// a special open line and close line with the translated body between them. All other
        /// members get a translated header, initializer assignments, body lines and a closing line.
        /// </summary>
        private static void AddMember(MqlClass block, string returnType, string name, string parameters, string initializers, string body, int line, int bodyLine) {
            if (name.StartsWith(StringTable.GetString890())) {
                // The kind is the text after the first eight characters, trimmed.
                string kind = name.Substring(8).Trim();
                string mapped;
                if (!AccessorKinds.TryGetValue(kind, out mapped)) {
                    return;
                }
                parameters = Regex.Replace(Regex.Replace(parameters, StringTable.GetString2694(), StringTable.GetString18()), StringTable.GetString2863(), StringTable.GetString18());
                // The parameters are translated inside the wrapping text, and Substring then cuts
                // the outermost character off each side again.
                string translated = TranslateLine(StringTable.GetString1723() + parameters + StringTable.GetString174());
                translated = translated.Substring(1, translated.Length - 2).Trim();
                // Entry layout is kind, mapped name, translated return type, translated
                // parameters; BuildAccessors reads the entry by these indexes.
                block.Entries.Add(new string[] { kind, mapped, TranslateLine(returnType).Trim(), translated });
                name = StringTable.GetString2864() + mapped;
            }
            if (name.StartsWith(StringTable.GetString2851())) {
                BeginFunction(StringTable.GetString18(), StringTable.GetString18());
                block.Statements.Add(new KeyValuePair<string, int>(StringTable.GetString2865(), line));
                inFunctionBody = true;
                int current = bodyLine;
                foreach (string bodyLineText in body.Split('\n')) {
                    block.Statements.Add(new KeyValuePair<string, int>(TranslateLine(bodyLineText), current++));
                }
                inFunctionBody = false;
                block.Statements.Add(new KeyValuePair<string, int>(StringTable.GetString2866(), line));
                return;
            }
            // Resets the per-function sets from this member's parameters before its body is
            // translated.
            BeginFunction(returnType, parameters);
            string parameterList = TranslateLine(StringTable.GetString1723() + parameters + StringTable.GetString174());
            parameterList = parameterList.Substring(1, parameterList.Length - 2);
            // A member with no return type whose name equals the class name is written as a
            // constructor.
            bool isConstructor = returnType.Length == 0 && name == block.ClassName;
            string header = isConstructor
                ? StringTable.GetString2828() + block.ClassName + StringTable.GetString1723() + parameterList + StringTable.GetString2867()
                : StringTable.GetString2828() + TranslateLine(returnType).Trim() + StringTable.GetString323() + name + StringTable.GetString1723() + parameterList + StringTable.GetString2867();
            if (usesScopes) {
                header += StringTable.GetString2788();
            }
            block.Statements.Add(new KeyValuePair<string, int>(header, line));
            inFunctionBody = true;
            // Each initializer matched by GetString2868 becomes an assignment statement at the
            // start of the body.
            if (initializers.Length > 0) {
                foreach (Match initializer in Regex.Matches(initializers.TrimStart(':', ' '), StringTable.GetString2868())) {
                    block.Statements.Add(new KeyValuePair<string, int>(StringTable.GetString591() + initializer.Groups[1].Value + StringTable.GetString2755() + TranslateLine(initializer.Groups[2].Value) + StringTable.GetString798(), line));
                }
            }
            // Body lines get consecutive source lines starting at the body's first line, and each
            // source line becomes one statement.
            int lineNumber = bodyLine;
            foreach (string bodyLineText in body.Split('\n')) {
                block.Statements.Add(new KeyValuePair<string, int>(TranslateLine(bodyLineText), lineNumber++));
            }
            inFunctionBody = false;
            // The closing text matches the header: GetString2789 with scopes, GetString1365
            // without.
            block.Statements.Add(new KeyValuePair<string, int>(usesScopes ? StringTable.GetString2789() : StringTable.GetString1365(), line));
        }

        /// <summary>
        /// Index of the brace that closes the one at start, or -1 when the text ends first. Braces
        /// inside literals are counted too.
        /// </summary>
        private static int FindMatchingBrace(string text, int start) {
            int depth = 0;
            for (int i = start; i < text.Length; i++) {
                if (text[i] == '{') {
                    depth++;
                } else if (text[i] == '}') {
                    depth--;
                    if (depth == 0) {
                        return i;
                    }
                }
            }
            return -1;
        }

        private static int LineAt(string text, int position) {
            int line = 1;
            for (int i = 0; i < position && i < text.Length; i++) {
                if (text[i] == '\n') {
                    line++;
                }
            }
            return MapLine(line);
        }

        /// <summary>
        /// Returns the line itself when there is no map or the line lies outside it.
        /// </summary>
        private static int MapLine(int line) {
            int[] map = lineMap;
            if (map == null || line < 1 || line > map.Length) {
                return line;
            }
            return map[line - 1];
        }

        /// <summary>
        /// Counts value in text[0..end), with end clamped to the text length.
        /// </summary>
        private static int CountChar(string text, int end, char value) {
            int count = 0;
            for (int i = 0; i < end && i < text.Length; i++) {
                if (text[i] == value) {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Replaces start..end inclusive with spaces, except newlines, so length and line count
        /// stay the same.
        /// </summary>
        private static void BlankRange(StringBuilder builder, int start, int end) {
            for (int i = start; i <= end && i < builder.Length; i++) {
                if (builder[i] != '\n') {
                    builder[i] = ' ';
                }
            }
        }

        /// <summary>
        /// Decodes a file by its byte order mark: FF FE as UTF-16 little-endian, FE FF as
        /// big-endian and EF BB BF as UTF-8, each with the mark stripped. Without a mark, more than
        /// 40 zero bytes in the first 400 means UTF-16 little-endian, otherwise UTF-8. ASCII text
        /// stored as UTF-16 has a zero in every other byte, about 200 in 400.
        /// </summary>
        private static string ReadSource(string path) {
            byte[] bytes = File.ReadAllBytes(path);
            if (bytes.Length >= 2 && bytes[0] == 255 && bytes[1] == 254) {
                return Encoding.Unicode.GetString(bytes, 2, bytes.Length - 2);
            }
            if (bytes.Length >= 2 && bytes[0] == 254 && bytes[1] == 255) {
                return Encoding.BigEndianUnicode.GetString(bytes, 2, bytes.Length - 2);
            }
            if (bytes.Length >= 3 && bytes[0] == 239 && bytes[1] == 187 && bytes[2] == 191) {
                return Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3);
            }
            int zeros = 0;
            for (int i = 0; i < Math.Min(bytes.Length, 400); i++) {
                if (bytes[i] == 0) {
                    zeros++;
                }
            }
            if (zeros > 40) {
                return Encoding.Unicode.GetString(bytes);
            }
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Formats one property as GetString2871 plus the quoted key and value.
        /// </summary>
        private static string FormatProperty(KeyValuePair<string, string> property) {
            return StringTable.GetString2871() + Quote(property.Key) + StringTable.GetString333() + Quote(property.Value) + StringTable.GetString2870();
        }

        /// <summary>
        /// Maps GetString2563 to GetString2562 and GetString2561 to GetString2560; every other
        /// match becomes GetString2558.
        /// </summary>
        private static string MapTypeKeyword(Match match) {
            if (match.Value == StringTable.GetString2563()) {
                return StringTable.GetString2562();
            }
            if (match.Value == StringTable.GetString2561()) {
                return StringTable.GetString2560();
            }
            return StringTable.GetString2558();
        }

        /// <summary>
        /// Builds an array declaration from groups 1 and 2, with group 3 as the size, or
        /// GetString592 when group 3 is empty. The Alt variant differs only in its closing text.
        /// </summary>
        private static string RewriteArrayDeclaration(Match match) {
            return StringTable.GetString2872() + match.Groups[1].Value + StringTable.GetString2873() + match.Groups[2].Value + StringTable.GetString2874() + match.Groups[1].Value + StringTable.GetString2875() + (match.Groups[3].Value.Length > 0 ? match.Groups[3].Value : StringTable.GetString592()) + StringTable.GetString2870();
        }

        /// <summary>
        /// Group 1 is parsed as hex digits. Values up to 2147483647 (7FFFFFFF) keep their text, and
        /// larger ones such as 80000000 (2147483648) are wrapped in GetString2876 and GetString174.
        /// More than eight significant digits make Convert.ToUInt32 throw OverflowException.
        /// </summary>
        private static string RewriteHexLiteral(Match match) {
            if (Convert.ToUInt32(match.Groups[1].Value, 16) <= 2147483647u) {
                return match.Value;
            }
            return StringTable.GetString2876() + match.Groups[1].Value + StringTable.GetString174();
        }

        /// <summary>
        /// Packs three decimal components as first | second &lt;&lt; 8 | third &lt;&lt; 16, each
        /// masked to 0..255. (255, 128, 0) gives 255 + 32768 = 33023, and a component of 256 is
        /// masked to 0. Non-numeric or too-large text makes int.Parse throw.
        /// </summary>
        private static string RgbToInt(Match match) {
            return ((int.Parse(match.Groups[1].Value) & 255) | ((int.Parse(match.Groups[2].Value) & 255) << 8) | ((int.Parse(match.Groups[3].Value) & 255) << 16)).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Keeps group 1 and the type, then assigns NewInstance for the type and the variable name.
        /// </summary>
        private static string RewriteDeclaration(Match match) {
            return match.Groups[1].Value + match.Groups[2].Value + StringTable.GetString323() + match.Groups[3].Value + StringTable.GetString2755() + NewInstance(match.Groups[2].Value, match.Groups[3].Value) + StringTable.GetString798();
        }

        private static string RewriteArrayDeclarationAlt(Match match) {
            return StringTable.GetString2872() + match.Groups[1].Value + StringTable.GetString2873() + match.Groups[2].Value + StringTable.GetString2874() + match.Groups[1].Value + StringTable.GetString2875() + (match.Groups[3].Value.Length > 0 ? match.Groups[3].Value : StringTable.GetString592()) + StringTable.GetString2877();
        }

        /// <summary>
        /// Returns group 1 of GetString2878 on the trimmed part, or an empty string when the
        /// pattern does not match.
        /// </summary>
        private static string ExtractParameterName(string text) {
            return Regex.Match(text.Trim(), StringTable.GetString2878()).Groups[1].Value;
        }

        /// <summary>
        /// Replaces each name, framed by GetString2633 fragments, with its trimmed value, pairing
        /// names and values by position and ignoring extras on either side. Replacements run in
        /// order, so text inserted for one name is seen by later names. Values act as regex
        /// replacement strings.
        /// </summary>
        private static string SubstituteParameters(string text, string[] names, string[] values) {
            for (int i = 0; i < names.Length && i < values.Length; i++) {
                text = Regex.Replace(text, StringTable.GetString2633() + Regex.Escape(names[i]) + StringTable.GetString2633(), values[i].Trim());
            }
            return text;
        }

        /// <summary>
        /// Collapses alias type names onto three canonical names so that function-template copies
        /// are keyed consistently; other names pass through unchanged.
        /// </summary>
        private static string NormalizeTypeName(string typeName) {
            if (typeName == StringTable.GetString2570() || typeName == StringTable.GetString2561()) {
                return StringTable.GetString2560();
            }
            if (typeName == StringTable.GetString2571() || typeName == StringTable.GetString2559()) {
                return StringTable.GetString2558();
            }
            if (typeName == StringTable.GetString2563()) {
                return StringTable.GetString2562();
            }
            return typeName;
        }

        /// <summary>
        /// One definition found by ExpandMacros: Body runs from the signature through the closing
        /// brace and an optional ';'. Kind comes from the three signature shapes, and SourceLine is
        /// already mapped through lineMap.
        /// </summary>
        private sealed class MacroDefinition {
            public string Name;
            public string Body;
            public string Kind;
            public string[] ParameterNames;
            public int SourceLine;
            public string OriginalText;
        }
        /// <summary>
        /// One class collected by ExtractClasses. Statements carry source lines through to the
        /// output writer.
        /// </summary>
        private class MqlClass {
            public string ClassName = StringTable.GetString18();
            public string BaseClassName = StringTable.GetString18();
            public bool IsExported;
            public int Line;
            /// <summary>
            /// Field names collected from ';' declarations.
            /// </summary>
            public readonly List<string> Tags = new List<string>();
            /// <summary>
            /// Each entry is kind, mapped name, return type and parameter text, as AddMember stores
            /// them.
            /// </summary>
            public readonly List<string[]> Entries = new List<string[]>();
            public readonly List<KeyValuePair<string, int>> Statements = new List<KeyValuePair<string, int>>();
        }
        /// <summary>
        /// Keeps the output text and Result's per-line source record in step.
        /// </summary>
        private sealed class OutputWriter {
            public MqlTranslation Result;
            public StringBuilder Output;

            /// <summary>
            /// Records exactly one source line per call.
            /// </summary>
            public void WriteLine(string text, int line) {
                this.Output.Append(text).Append(StringTable.GetString453());
                this.Result.AddSourceLine(line);
            }
        }
        private sealed class NameFilter {
            public HashSet<string> ExcludedNames;
            public HashSet<string> ReplaceableNames;
            public NameFilter() {
            }
            /// <summary>
            /// True when the name is locally tracked, or tracked file-wide and not locally
            /// untracked.
            /// </summary>
            public bool IsForcedName(string name) {
                return MqlTranslator.localTracked.Contains(name) || (!MqlTranslator.localUntracked.Contains(name) && ExcludedNames.Contains(name));
            }
            /// <summary>
            /// Only names in ReplaceableNames are rewritten, into the same array form that
            /// RewriteArrayDeclaration builds.
            /// </summary>
            public string RewriteNameGroup(Match match) {
                if (!ReplaceableNames.Contains(match.Groups[1].Value))
                    return match.Value;
                return StringTable.GetString2872() + match.Groups[1].Value + StringTable.GetString2873() + match.Groups[2].Value + StringTable.GetString2874() + match.Groups[1].Value + StringTable.GetString2875() + (match.Groups[3].Value.Length > 0 ? match.Groups[3].Value : StringTable.GetString592()) + StringTable.GetString2870();
            }
            /// <summary>
            /// Rewrites a declaration whose type is in ReplaceableNames into one initialized by
            /// NewInstance, unless the type starts with GetString4831.
            /// </summary>
            public string RewriteArgsGroup(Match match) {
                if (!ReplaceableNames.Contains(match.Groups[2].Value) || match.Groups[2].Value.StartsWith(StringTable.GetString4831()))
                    return match.Value;
                return match.Groups[1].Value + match.Groups[2].Value + StringTable.GetString323() + match.Groups[3].Value + StringTable.GetString2755() + MqlTranslator.NewInstance(match.Groups[2].Value, match.Groups[3].Value) + StringTable.GetString798();
            }
        }
        private sealed class RewriteContext {
            public NameFilter Filter;
            public Func<string, bool> NameTest;
            public RewriteContext() {
            }
            /// <summary>
            /// Rewrites only when group 1 is a tracked type and group 3 passes NameTest. Inside a
            /// function body with scopes on it uses the GetString4833 form, elsewhere the
            /// GetString1723 form.
            /// </summary>
            public string RewriteTrackedCall(Match match) {
                if (!MqlTranslator.trackedTypes.Contains(match.Groups[1].Value) || !NameTest(match.Groups[3].Value))
                    return match.Value;
                return match.Groups[1].Value + StringTable.GetString323() + match.Groups[2].Value + StringTable.GetString2755() + ((MqlTranslator.usesScopes && MqlTranslator.inFunctionBody) ? StringTable.GetString4833() + match.Groups[3].Value + match.Groups[4].Value + StringTable.GetString4834() : StringTable.GetString1723() + match.Groups[3].Value + match.Groups[4].Value + StringTable.GetString4832()) + StringTable.GetString798();
            }
            /// <summary>
            /// Both names must pass NameTest.
            /// </summary>
            public string RewriteGroupPair(Match match) {
                if (!NameTest(match.Groups[2].Value) || !NameTest(match.Groups[4].Value))
                    return match.Value;
                return match.Groups[1].Value + match.Groups[2].Value + match.Groups[3].Value + StringTable.GetString4835() + match.Groups[4].Value + match.Groups[5].Value + StringTable.GetString2870();
            }
            /// <summary>
            /// Applies only inside functions that return a tracked type.
            /// </summary>
            public string RewriteActiveBlock(Match match) {
                if (!MqlTranslator.returnsTrackedType || !NameTest(match.Groups[1].Value))
                    return match.Value;
                return StringTable.GetString4836() + match.Groups[1].Value + match.Groups[2].Value + StringTable.GetString4837();
            }
        }
        /// <summary>
        /// Holds literals removed during comparison rewriting; a marker's number is the literal's
        /// index in Literals.
        /// </summary>
        private sealed class StringStash {
            public List<string> Literals;
            public StringStash() {
            }
            /// <summary>
            /// Markers are GetString2769, the index, then GetString2769 again, which is how
            /// ClassifyOperand recognises them.
            /// </summary>
            public string StashLiteral(Match match) {
                Literals.Add(match.Value);
                return StringTable.GetString2769() + (Literals.Count - 1).ToString() + StringTable.GetString2769();
            }
            /// <summary>
            /// Restores the literal whose index is in group 1 of the GetString2773 match.
            /// </summary>
            public string RestoreLiteral(Match match) {
                return Literals[int.Parse(match.Groups[1].Value)];
            }
        }
        /// <summary>
        /// One comparison pass. Changed tells RewriteComparisons whether to run another pass.
        /// </summary>
        private sealed class OperandRewriter {
            public StringStash Stash;
            public bool Changed;
            public OperandRewriter() {
            }
            public string WrapOperands(Match match) {
                int left = MqlTranslator.ClassifyOperand(match.Groups[1].Value);
                int right = MqlTranslator.ClassifyOperand(match.Groups[3].Value);
                // Rewrites when either side is an object, or when both sides are global values. A
                // global value compared with a number stays as it is. The rewritten text holds
                // both trimmed operands and the operator.
                if (left == 2 || right == 2 || (left == 1 && right == 1)) {
                    Changed = true;
                    return StringTable.GetString4838() + match.Groups[1].Value.Trim() + StringTable.GetString333() + match.Groups[3].Value.Trim() + StringTable.GetString3160() + match.Groups[2].Value + StringTable.GetString4839();
                }
                return match.Value;
            }
        }
        private sealed class CallRewriter {
            public List<MacroDefinition> Macros;
            public Dictionary<string, string> TypeByName;
            public Func<string, string> NameLookup;
            public CallRewriter() {
            }
            /// <summary>
            /// Renames every call of a GetString888 macro to its generated name.
            /// </summary>
            public string ReplaceMacroCalls(string text) {
                foreach (MacroDefinition macro in Macros.Where(m => m.Kind == StringTable.GetString888())) {
                    ArgumentFormatter formatter = new ArgumentFormatter();
                    formatter.Owner = this;
                    formatter.Macro = macro;
                    text = Regex.Replace(text, StringTable.GetString2633() + Regex.Escape(formatter.Macro.Name) + StringTable.GetString2780(), formatter.FormatArguments);
                }
                return text;
            }
            /// <summary>
            /// Infers an argument's type. Integers, GetString4840 matches, quoted text and the
            /// words GetString2537 or GetString2538 map to fixed type names. Otherwise the name
            /// found by GetString4841 is looked up in TypeByName. Returns null when nothing
            /// applies.
            /// </summary>
            public string MapTypeName(string argument) {
                argument = argument.Trim();
                if (Regex.IsMatch(argument, StringTable.GetString2752())) return StringTable.GetString2558();
                if (Regex.IsMatch(argument, StringTable.GetString4840())) return StringTable.GetString2567();
                if (argument.StartsWith(StringTable.GetString1472())) return StringTable.GetString2569();
                if (argument == StringTable.GetString2537() || argument == StringTable.GetString2538()) return StringTable.GetString2566();
                Match match = Regex.Match(argument, StringTable.GetString4841());
                string typeName;
                if (match.Success && TypeByName.TryGetValue(match.Groups[1].Value, out typeName)) return typeName;
                return null;
            }
            private sealed class ArgumentFormatter {
                public CallRewriter Owner;
                public MacroDefinition Macro;
                public ArgumentFormatter() {
                }
                /// <summary>
                /// Joins Name and the comma-split, sanitized arguments with GetString603, exactly
                /// as the copy names in ExpandMacros are built.
                /// </summary>
                public string FormatArguments(Match match) {
                    return Macro.Name + StringTable.GetString603() + string.Join(StringTable.GetString603(), match.Groups[1].Value.Split(',').Select(MqlTranslator.SanitizeIdentifier).ToArray());
                }
            }
        }
        private sealed class MacroCallMatcher {
            public CallRewriter Owner;
            public MacroDefinition Macro;
            public MacroCallMatcher() {
            }
            /// <summary>
            /// True when the trimmed argument is one of this macro's parameter names.
            /// </summary>
            public bool ContainsArgument(string argument) {
                return Macro.ParameterNames.Contains(argument.Trim());
            }
            /// <summary>
            /// Selects GetString2778 definitions that share this macro's name.
            /// </summary>
            public bool MatchesMacroDeclaration(MacroDefinition macro) {
                return macro.Kind == StringTable.GetString2778() && macro.Name == Macro.Name;
            }
        }
        /// <summary>
        /// Raw parameter texts of a function template, split at top-level commas.
        /// </summary>
        private sealed class ParameterList {
            public List<string> Names;
        }
        private sealed class ParameterResolver {
            public ParameterList Signature;
            public CallRewriter Owner;
            public List<string> Arguments;
            public ParameterResolver() {
            }
            /// <summary>
            /// Finds the first parameter whose text matches parameterName and whose argument at the
            /// same index has a known type. The search continues past parameters whose argument
            /// type is unknown, and it returns GetString2567 when none resolves.
            /// </summary>
            public string ResolveKind(string parameterName) {
                for (int index = 0; index < Signature.Names.Count && index < Arguments.Count; index++) {
                    if (Regex.IsMatch(Signature.Names[index], StringTable.GetString2633() + Regex.Escape(parameterName) + StringTable.GetString2633())) {
                        string typeName = Owner.NameLookup(Arguments[index]);
                        if (typeName != null)
                            return typeName;
                    }
                }
                return StringTable.GetString2567();
            }
        }
        /// <summary>
        /// Holds the include path so that SystemIncludes.Any can test its prefixes, ignoring case.
        /// </summary>
        private sealed class PathPrefixMatcher {
            public string Path;

            public PathPrefixMatcher() {
            }


            public bool StartsWithPath(string prefix) {
                return Path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
            }
        }
        /// <summary>
        /// Collects overload data while rewriting signatures. For each key of name, GetString318
        /// and parameter count it stores the positions of value-type parameters, their types and
        /// the return type.
        /// </summary>
        private sealed class SignatureRewriter {
            public Dictionary<string, HashSet<int>> OverloadIndexes;
            public Dictionary<string, Dictionary<int, string>> OverloadArgs;
            public Dictionary<string, string> OverloadKinds;
            public SignatureRewriter() {
            }
            /// <summary>
            /// Leaves a signature alone when its return type or name is reserved or its parameter
            /// list is blank. By-reference parameters are rewritten without being recorded.
            /// By-value parameters of a value type or a GetString4845 type get the GetString2807
            /// prefix and are recorded, and other by-value ones are only respaced. The text between
            /// the name's '(' and the last ')' is replaced.
            /// </summary>
            public string RewriteSignature(Match match) {
                if (MqlTranslator.ReservedTypes.Contains(match.Groups[1].Value) || MqlTranslator.ReservedTypes.Contains(match.Groups[3].Value) || match.Groups[4].Value.Trim().Length == 0)
                    return match.Value;
                List<string> parameters = MqlTranslator.SplitArguments(match.Groups[4].Value);
                bool changed = false;
                HashSet<int> indexes = new HashSet<int>();
                Dictionary<int, string> kinds = new Dictionary<int, string>();
                for (int index = 0; index < parameters.Count; index++) {
                    string parameter = parameters[index].Trim();
                    // Parameters containing GetString4842 are left as they are.
                    if (parameter.Contains(StringTable.GetString4842()))
                        continue;
                    Match byReference = Regex.Match(parameter, StringTable.GetString4843(), RegexOptions.Singleline);
                    if (byReference.Success) {
                        parameters[index] = StringTable.GetString323() + byReference.Groups[1].Value + StringTable.GetString323() + byReference.Groups[2].Value + byReference.Groups[3].Value;
                        changed = true;
                        continue;
                    }
                    Match byValue = Regex.Match(parameter, StringTable.GetString4844());
                    if (byValue.Success) {
                        changed = true;
                        if (MqlTranslator.ValueTypes.Contains(byValue.Groups[1].Value) || byValue.Groups[1].Value.StartsWith(StringTable.GetString4845())) {
                            parameters[index] = StringTable.GetString2807() + byValue.Groups[1].Value + StringTable.GetString323() + byValue.Groups[2].Value;
                            indexes.Add(index);
                            kinds[index] = byValue.Groups[1].Value;
                        } else
                            parameters[index] = StringTable.GetString323() + byValue.Groups[1].Value + StringTable.GetString323() + byValue.Groups[2].Value;
                    }
                }
                if (!changed)
                    return match.Value;
                // Only signatures with recorded positions are registered; a later signature with
                // the same key replaces the earlier entry.
                if (indexes.Count > 0) {
                    string key = match.Groups[3].Value + StringTable.GetString318() + parameters.Count;
                    OverloadIndexes[key] = indexes;
                    OverloadArgs[key] = kinds;
                    OverloadKinds[key] = match.Groups[1].Value;
                }
                // The search for '(' starts at the name's last character, offset relative to the
                // match.
                int open = match.Value.IndexOf('(', match.Groups[3].Index - match.Index + match.Groups[3].Length - 1);
                int close = match.Value.LastIndexOf(')');
                return match.Value.Substring(0, open + 1) + string.Join(StringTable.GetString599(), parameters.ToArray()).Trim() + match.Value.Substring(close);
            }
        }
        private sealed class ClassNameMatcher {
            public Match Match;

            public ClassNameMatcher() {
            }


            public bool NameMatches(MqlClass block) {
                return block.ClassName == Match.Groups[2].Value;
            }
        }
        private sealed class ClassEntryMatcher {
            public MqlClass Block;

            public ClassEntryMatcher() {
            }


            /// <summary>
            /// True for a GetString1435 entry whose target is the class itself.
            /// </summary>
            public bool IsBlockEntry(string[] entry) {
                return entry[0] == StringTable.GetString1435() && MqlTranslator.GetTargetName(entry[3]) == Block.ClassName;
            }
        }
        private sealed class KindMatcher {
            public string Kind;

            public KindMatcher() {
            }


            /// <summary>
            /// Entries without parameter text are not paired.
            /// </summary>
            public bool HasKind(string[] entry) {
                return entry[0] == Kind && entry[3].Length > 0;
            }
        }
    }
}
