/*
 * Keeps an in-memory list of every sentence span, with its translation sets, statuses,
 * output-language text and styles. The list is rebuilt from the database on a BackgroundWorker and
 * saved as XML, so it is available at the next start. The constructor loads the saved XML first
 * and then starts a refresh. Update runs worker_DoWork off the UI thread, and
 * worker_RunWorkerCompleted swaps in the new list, writes it to disk and re-enables the update
 * button. Search filters and sorts the list and clears the document cache. GetDocumentsForSpans
 * then fills that cache for the hits, and GetParagraphsOfDocument builds display parts for one
 * document.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using SingleFeeder;
using SingleFeederSatellite.Properties;

namespace SingleFeederSatellite
{
    public class FullTextSearch
    {
        private const string bufferFileName = "Texts.txt";
        /// <summary>
        /// The list that Search filters. It is replaced as a whole, never edited in place.
        /// readBuffer and the completion handler set it to an empty list when loading fails.
        /// </summary>
        private List<SearchResult> texts;
        private string bufferFilePath;
        private BackgroundWorker worker;
        /// <summary>
        /// Documents for the current search results. Null means they must be fetched again, and
        /// Search sets it to null.
        /// </summary>
        private List<DocumentSearchResult> docResults = null;
        private MainWindow mainWindow;
        /// <summary>
        /// Supplied by the caller and only read here, to set each document result's Ignore flag.
        /// </summary>
        private HashSet<int> ignoreDocumentIds;
        /// <summary>
        /// Search sets this to -1, and GetDocumentsForSpans records the span it was last called
        /// with.
        /// </summary>
        public int LastHighlightSpanId { get; private set; }

        public FullTextSearch(MainWindow mainWindow, HashSet<int> ignoreDocumentIds)
        {
            this.mainWindow = mainWindow;
            this.ignoreDocumentIds = ignoreDocumentIds;
            this.LastHighlightSpanId = 0;
            bufferFilePath = Path.Combine(mainWindow.DataDirectory, bufferFileName);
            // Loading the saved buffer before starting the refresh lets searches run on the last
            // saved list while the worker rebuilds it.
            readBuffer();
            this.Update();
        }


        /// <summary>
        /// Creates the worker and hooks its handlers only on the first call. A call while a run is
        /// in progress returns at once, because RunWorkerAsync on a busy worker throws. The update
        /// button stays disabled until the completion handler re-enables it.
        /// </summary>
        public void Update()
        {
            if (worker == null)
            {
                worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler(worker_DoWork);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            }
            else if (worker.IsBusy)
                return;

            worker.RunWorkerAsync();
            mainWindow.buttonUpdate.Content = SingleFeeder.SharedTextResources.FullTextSearch_btnUpdate;
            mainWindow.buttonUpdate.IsEnabled = false;
            mainWindow.buttonUpdate.ToolTip = SingleFeeder.SharedTextResources.FullTextSearch_btnUpdateToolTip;
        }

        /// <summary>
        /// Only reads the database and builds new objects; it does not touch the UI. Any exception
        /// is logged and leaves e.Result null, which the completion handler treats as failure.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                Dictionary<int, string> sentences;
                Dictionary<int, HashSet<int>> translationSetLists, statusLists;
                Dictionary<int, int> translatedSentenceIds;
                Dictionary<int, string> translatedSentences;

                SingleFeederDB.DB.GetAllSentences(
                    out sentences,
                    out translationSetLists,
                    out statusLists,
                    out translatedSentenceIds,
                    out translatedSentences);
                // An empty translation map is taken to mean no output language is set, so the
                // per-span translation lookup is skipped.
                var outputLanguageIsSet = translatedSentenceIds.Count > 0;

                var nextTexts = new List<SearchResult>();

                foreach (var spanId in sentences.Keys)
                {
                    var text = sentences[spanId];
                    string translatedText = null;
                    int translatedSpanId = 0;
                    // A span without a translation keeps SpanIdOutputLanguage 0 and
                    // TextOutputLanguage null.
                    if (outputLanguageIsSet && translatedSentenceIds.TryGetValue(spanId, out translatedSpanId))
                    {
                        translatedText = translatedSentences[translatedSpanId];
                    }
                    // The indexers require translationSetLists and statusLists to hold an entry
                    // for every sentence. A missing key throws, and the catch below abandons the
                    // whole refresh.
                    nextTexts.Add(new SearchResult
                    {
                        SpanId = spanId,
                        Text = text,
                        SearchText = SearchResult.NormalizeText(text),
                        TranslationSetIds = translationSetLists[spanId].ToList(),
                        StatusIds = statusLists[spanId].ToList(),
                        SpanIdOutputLanguage = translatedSpanId,
                        TextOutputLanguage = translatedText
                    });
                }

                var paragraphStyles = SingleFeederDB.DB.GetAllParagraphStyles();

                // Rows are positional arrays. Columns 5 and 6 become -1 when they are not an int,
                // such as a database null. Column 7 counts as a numbered heading only when it is
                // an SByte equal to 1.
                var paragraphStylesList = paragraphStyles.Select(
                    style => new SearchResultParagraphStyle
                    {
                        TranslationSetId = (int)style[0],
                        ParagraphUnique = style[1] as string,
                        ParagraphStyleName = style[2] as string,
                        ParagraphLatentStyleName = style[3] as string,
                        ParagraphDisplayStyleName = style[4] as string,
                        DocxDocumentId = style[5] is int ? (int)style[5] : -1,
                        FrameMakerDocumentId = style[6] is int ? (int)style[6] : -1,
                        IsNumberedHeading = (style[7] is SByte) && (SByte)style[7] == 1
                    }).ToList();

                var spanStylesDb = SingleFeederDB.DB.GetSupportedSpanStyles(null);
                var spanStylesList = ConvertSpanStyles(spanStylesDb);

                foreach (var result in nextTexts)
                {
                    // Each result keeps only the styles whose TranslationSetId is in its own sets.
                    // For example, TranslationSetIds [3, 7] and span styles for sets 3, 3 and 9
                    // give SpanStyles {3: [both set-3 styles]}.
                    result.ParagraphStyles = paragraphStylesList.Where(
                        style => result.TranslationSetIds.Contains(style.TranslationSetId)).ToList();

                    result.SpanStyles = new Dictionary<int, List<SearchResultSpanStyle>>();
                    foreach (var style in spanStylesList.Where(st => result.TranslationSetIds.Contains(st.TranslationSetId)))
                    {
                        if (!result.SpanStyles.ContainsKey(style.TranslationSetId))
                        {
                            result.SpanStyles.Add(style.TranslationSetId, new List<SearchResultSpanStyle>());
                        }
                        result.SpanStyles[style.TranslationSetId].Add(style);
                    }
                }


                e.Result = nextTexts;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error while loading the current texts:\r\n{0}", ex);
            }
        }

        /// <summary>
        /// Maps positional rows to span styles. Start and length use "as int?", so a non-int value
        /// becomes null. Columns 0 and 6 are cast directly and throw if they are not ints. Shared
        /// by the background refresh and GetParagraphsOfDocument.
        /// </summary>
        private static List<SearchResultSpanStyle> ConvertSpanStyles(List<object[]> spanStylesDb)
        {
            return spanStylesDb.Select(
                style => new SearchResultSpanStyle
                {
                    TranslationSetId = (int)style[0],
                    FormatStartIndex = style[1] as int?,
                    FormatLength = style[2] as int?,
                    SpanStyleName = style[3] as string,
                    FieldCode = style[4] as string,
                    FieldValue = style[5] as string,
                    DocxDocumentId = (int)style[6],
                }).ToList();
        }

        /// <summary>
        /// A null result means the worker failed. The old list is then replaced by an empty one,
        /// the buffer file is left as it was, and an error box is shown. On success, the new list
        /// is written to the buffer file.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            texts = e.Result as List<SearchResult>;
            if (texts != null)
                this.Buffer();
            else
            {
                texts = new List<SearchResult>();
                FGMessageBox.Show(SingleFeeder.SharedTextResources.Satellite_MessageErrorFulltextSearchUpdate,
                    null, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }

            mainWindow.buttonUpdate.Content = SingleFeeder.SharedTextResources.SFSatelliteFullTextSearch_btnUpdate;
            mainWindow.buttonUpdate.IsEnabled = true;
            mainWindow.buttonUpdate.ToolTip = null;
        }

        /// <summary>
        /// A missing file or a deserialization error yields an empty list rather than an exception.
        /// </summary>
        private void readBuffer()
        {
            XmlSerializer s = new XmlSerializer(typeof(List<SearchResult>));
            if (File.Exists(bufferFilePath))
            {
                using (StreamReader reader = new StreamReader(bufferFilePath, false))
                {
                    try
                    {
                        texts = s.Deserialize(reader) as List<SearchResult>;
                    }
                    catch
                    {
                        texts = new List<SearchResult>();
                    }
                    reader.Close();
                }
            }
            else
                texts = new List<SearchResult>();
        }

        public void Buffer()
        {
            XmlSerializer s = new XmlSerializer(typeof(List<SearchResult>));
            // The false argument overwrites the file rather than appending to it.
            using (StreamWriter writer = new StreamWriter(bufferFilePath, false))
            {
                s.Serialize(writer, texts);
                writer.Close();
            }
        }

        /// <summary>
        /// Clearing docResults and setting LastHighlightSpanId to -1 makes GetDocumentsNecessary
        /// return true after every search. A null or empty term returns an empty list without
        /// scanning. Matching is done by SearchResult.Search, and ordering by a comparer built from
        /// the same term.
        /// </summary>
        public List<SearchResult> Search(string search, SearchCombination combination)
        {
            docResults = null;
            LastHighlightSpanId = -1;

            var results = new List<SearchResult>();
            if (!string.IsNullOrEmpty(search))
            {
                results = texts.Where(result => (result.Search(search, combination))).ToList();
                results.Sort(new SearchResultComparer(search));
            }
            return results;
        }

        /// <summary>
        /// For example, with a cached result and LastHighlightSpanId 5, passing 8 gives true.
        /// Passing 5 or 0 gives false, because a non-positive id never forces a reload.
        /// </summary>
        public bool GetDocumentsNecessary(int highlightSpanId)
        {
            return docResults == null || (highlightSpanId > 0 && this.LastHighlightSpanId != highlightSpanId);
        }
        /// <summary>
        /// The first call after a Search queries the database for every result span. Later calls
        /// reuse the cached documents and only recompute Highlight and each result's Documents.
        /// </summary>
        public List<DocumentSearchResult> GetDocumentsForSpans(List<SearchResult> searchResults, int highlightSpanId)
        {
            this.LastHighlightSpanId = highlightSpanId;
            bool existingDocResults = docResults != null;
            if (docResults == null)
            {
                int[] spanIds = searchResults.Select(res => res.SpanId).ToArray();
                Dictionary<int, HashSet<int>> documentIds;
                Dictionary<int, DocumentTree> documentTrees;
                Dictionary<int, string> documentNames;
                Dictionary<int, int> frameMakerDocumentIds;
                Dictionary<int, int> docxDocumentIds;
                SingleFeederDB.DB.GetDocumentsForSpans(spanIds, out documentIds, out documentTrees, out documentNames, out frameMakerDocumentIds, out docxDocumentIds);

                // One result per named document. documentTrees must hold a tree for each name, or
                // the indexer throws. ContainedSpanIds turns the span-to-documents map around,
                // listing the spans that name this document.
                this.docResults = documentNames.Select(
                pair =>
                    new DocumentSearchResult
                    {
                        DocumentId = pair.Key,
                        Name = pair.Value,
                        Tree = documentTrees[pair.Key],
                        FrameMakerDocumentId = frameMakerDocumentIds.ContainsKey(pair.Key) ? frameMakerDocumentIds[pair.Key] : -1,
                        DOCXDocumentId = docxDocumentIds.ContainsKey(pair.Key) ? docxDocumentIds[pair.Key] : -1,
                        HasExternalDocument = docxDocumentIds.ContainsKey(pair.Key) || frameMakerDocumentIds.ContainsKey(pair.Key),
                        ContainedSpanIds = documentIds.Where(spanIdPair => spanIdPair.Value.Contains(pair.Key)).Select(spanIdPair => spanIdPair.Key).ToArray(),
                        Highlight = documentIds.ContainsKey(highlightSpanId) && (documentIds[highlightSpanId].Contains(pair.Key)),
                        Ignore = this.ignoreDocumentIds.Contains(pair.Key)
                    }).ToList();
            }

            // Runs on both the fresh and the cached path, so a changed highlight span is reflected
            // even without a database query.
            docResults.ForEach(res => res.Highlight = res.ContainedSpanIds.Contains(highlightSpanId));

            // Each search result receives every document whose ContainedSpanIds include its span.
            searchResults.ForEach(
                res =>
                    res.Documents =
                        docResults.Where(docRes => docRes.ContainedSpanIds.Contains(res.SpanId)).ToList());

            // On the cached path, the caller gets a new list holding the same document objects,
            // and that copy becomes the cache. A fresh fetch returns the cache list itself.
            if (existingDocResults)
                return docResults = new List<DocumentSearchResult>(docResults);
            else
                return docResults;
        }

        /// <summary>
        /// Loads one document's paragraphs in the configured output language. Each paragraph maps
        /// to its translation set ids in order, and each set is rendered as styled parts with
        /// single-space parts between sets.
        /// </summary>
        public List<ParagraphSearchResult> GetParagraphsOfDocument(DocumentSearchResult documentResult, SearchResult highlightSearchResult)
        {
            Dictionary<string, List<int>> paragraphs;
            Dictionary<string, string> paragraphStyles;
            Dictionary<string, string> paragraphLatentStyles;
            Dictionary<string, string> paragraphDisplayStyles;
            HashSet<string> numberedHeadings;
            Dictionary<int, int> translatedSpanIds;
            Dictionary<int, string> translatedSpans;

            SingleFeederDB.DB.GetSpansAndParagraphsOfDocument(
                documentResult.DocumentId,
                Settings.Default.OutputLanguage,
                out paragraphs,
                out paragraphStyles,
                out paragraphLatentStyles,
                out paragraphDisplayStyles,
                out numberedHeadings,
                out translatedSpanIds,
                out translatedSpans);

            // Span styles are requested only for the distinct translation set ids that occur in
            // this document's paragraphs.
            var spanStylesDb = SingleFeederDB.DB.GetSupportedSpanStyles(paragraphs.SelectMany(pair => pair.Value).Distinct().ToList());

            var spanStylesList = ConvertSpanStyles(spanStylesDb);

            var results = new List<ParagraphSearchResult>();
            int paraNum = 0;
            foreach (string paraId in paragraphs.Keys)
            {
                // IsMIF is true only for a positive FrameMaker id. ParaNum starts at 1 and follows
                // the enumeration order of the paragraphs dictionary.
                var result = new ParagraphSearchResult
                {
                    IsMIF = documentResult.FrameMakerDocumentId > 0,
                    Parent = documentResult,
                    ParagraphUnique = paraId,
                    Parts = new List<ParagraphSearchResultPart>(),
                    IsNumberedHeading = numberedHeadings.Contains(paraId),
                    ParaNum = ++paraNum
                };
                if (paragraphStyles.ContainsKey(paraId))
                {
                    result.StyleName = paragraphStyles[paraId];
                }
                if (paragraphLatentStyles.ContainsKey(paraId))
                    result.LatentStyleName = paragraphLatentStyles[paraId];
                if (paragraphDisplayStyles.ContainsKey(paraId))
                    result.DisplayStyleName = paragraphDisplayStyles[paraId];
                result.IsNumberedHeading = numberedHeadings.Contains(paraId);

                // pos runs through the whole paragraph. The separator takes ++pos, and
                // ListFromSpanStyle advances it by ref. With two sets, the parts are the first
                // set's parts, a space part, then the second set's parts.
                int pos = 0;
                var isFirst = true;
                foreach (int translationSetId in paragraphs[paraId])
                {
                    var spanStyles = spanStylesList.Where(st => st.TranslationSetId == translationSetId).ToList();
                    if (!isFirst)
                        result.Parts.Add(new ParagraphSearchResultPart { Text = " ", Pos = ++pos });
                    else
                        isFirst = false;

                    // A translation set with no span in the output language gets spanId 0 and
                    // placeholder text, and its parts are flagged IsNotFound.
                    var isNotFound = !translatedSpanIds.ContainsKey(translationSetId);
                    int spanId;
                    string text;
                    if (!isNotFound)
                    {
                        spanId = translatedSpanIds[translationSetId];
                        text = translatedSpans[spanId];
                    }
                    else
                    {
                        spanId = 0;
                        text = SharedTextResources.NullReferenceComment;
                    }
                    var parts = ParagraphSearchResultPart.ListFromSpanStyle(spanStyles, text, ref pos);
                    foreach (var part in parts)
                    {
                        // Parts are marked as the search span when their translation set belongs
                        // to highlightSearchResult, which therefore must not be null.
                        part.IsSearchSpan = highlightSearchResult.TranslationSetIds.Contains(translationSetId);
                        part.SpanId = spanId;
                        part.IsNotFound = isNotFound;
                        result.Parts.Add(part);
                    }
                }

                results.Add(result);
            }

            return results;
        }
    }
}
