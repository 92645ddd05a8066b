/*
 * Turns a user's recorded response into scoring numbers and readable annotations for performance
 * analysis. It counts keywords from localised word buckets in a transcript and evaluates semantic
 * expressions over those counts. It converts gaze, body-language, hand-movement and voice
 * measurements into ratios or averages, and renders transcript words in rich-text colours by
 * pitch/volume emphasis or rising inflection. It also copies polled LLM responses into
 * ScoreCriteria. The shared static keywordCache must be filled by CacheBucketWords before
 * CheckSemantic runs, and the transcript methods read the voice recording and transcript from the
 * PerformanceAnalysisManager singleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mibeza.LLM;
using Mibeza.Utility;
using UnityEngine;
using Math = System.Math;

namespace Mibeza
{
    public static class PerformanceAnalysisHelper
    {
        /// <summary>
        /// Maps each keyword-bucket name, plus an optional "names" entry, to its cleaned word list.
        /// CacheBucketWords replaces the whole dictionary on every call, so it holds words for only
        /// one identifiable at a time.
        /// </summary>
        public static Dictionary<string, string[]> keywordCache;
        /// <summary>
        /// Minimum gaze time an "eyes" target needs before GetEyeContactedCount counts it as looked
        /// at.
        /// </summary>
        private const float minEyeContactDuration = 0.3f;

        /// <summary>
        /// Registers every bucket name as a named constant in the expression parser, adds
        /// lt/lte/gt/gte functions that yield 1 or 0, then evaluates paramData. For example, if a
        /// bucket's cached words occur 3 times in the transcript in total, "gte(bucket,2)"
        /// evaluates to 1.
        /// </summary>
        private static float SemanticParse(string transcript, string[] keywordBuckets, string paramData)
        {
            var expressionParser = new TELVOZO.ExpressionParser.ExpressionParser();
            for (int i = 0; i < keywordBuckets.Length; i++)
            {
                // C# for-loop variables are shared by all closures, so without this per-iteration
                // copy every lambda would read keywordBuckets[keywordBuckets.Length] and throw
                // when evaluated.
                int j = i;
                // The count is computed lazily, only when Evaluate reads the constant. By then
                // keywordCache must contain every bucket name used, or the dictionary lookup
                // throws.
                expressionParser.AddConst(keywordBuckets[j], () => keywordCache[keywordBuckets[j]].Sum(t => TextUtils.CountOccuranceInString(t, transcript)));
            }
            // Register other functions with the parser
            expressionParser.AddFunc("lt",  p => (p[0] <  p[1]) ? 1 : 0); // Less than
            expressionParser.AddFunc("lte", p => (p[0] <= p[1]) ? 1 : 0); // Less than or equal
            expressionParser.AddFunc("gt",  p => (p[0] >  p[1]) ? 1 : 0); // Greater than
            expressionParser.AddFunc("gte", p => (p[0] >= p[1]) ? 1 : 0); // Greater than or equal
        
            // Parse the expression
            double result = expressionParser.Evaluate(paramData);
            return (float)result;
        }

        /// <summary>
        /// Chooses keywords in priority order. A non-empty "&lt;ID&gt;/keywords" CSV is returned
        /// as-is. With no configured buckets the result is null, so callers must handle null.
        /// Otherwise words are taken from the concatenated bucket texts, followed by the recognised
        /// names.
        /// </summary>
        public static List<string> GetKeywords(IIdentifiable identifiable, AnalysisUIConfig analysisUIConfig)
        {
            string extraWords = Localisation.GetText(identifiable.ID + "/keywords");
            if (!string.IsNullOrEmpty(extraWords))
            {
                return TextUtils.SplitAndCleanCSV(extraWords).ToList();
            }
            
            if (analysisUIConfig.keywordBuckets.Length == 0)
            {
                return null;
            }
            // Bucket texts are appended directly, with no separator inserted between them, before
            // ExtractWords splits them into words.
            string bucketWords = "";
            foreach (string keywordBucket in analysisUIConfig.keywordBuckets)
            {
                bucketWords += Localisation.GetText(identifiable.ID + "/" + keywordBucket);
            }
            string[] words = TextUtils.ExtractWords(bucketWords);
            List<string> keywords = new List<string>();
            int addedCount = 0;
            foreach (string word in words)
            {
                // Words of four characters or fewer are skipped and do not count towards the cap.
                if (word.Length < 5) continue;
                addedCount++;
                keywords.Add(word.ToLower());
                // The count is checked after adding, so the loop stops once the 51st qualifying
                // word is added. Up to 51 bucket words are kept.
                if (addedCount > 50) break;
            }

            // Names are added after the cap and length filter, so every recognised name is
            // included, lower-cased, even if short.
            string namedItemsCSV = Localisation.GetText(identifiable.ID + "/nameToRecognise");
            if (!string.IsNullOrEmpty(namedItemsCSV))
            {
                string[] namedItems = TextUtils.SplitAndCleanCSV(namedItemsCSV, true, ','); // split those definitely separated by commas
                foreach (var item in namedItems)
                {
                    keywords.Add(item.ToLower());
                }
                
            }

            return keywords;
        }

        /// <summary>
        /// Builds keywordCache for one identifiable from its localised bucket texts. It must be
        /// called before CheckSemantic for the same config. Buckets whose text splits to null are
        /// left out, which makes SemanticParse throw if an expression uses them. Dictionary.Add
        /// throws on a repeated key, so bucket names must be unique and must not be "names".
        /// </summary>
        public static void CacheBucketWords(IIdentifiable identifiable, AnalysisUIConfig analysisUIConfig)
        {
            keywordCache = new Dictionary<string, string[]>();
            foreach (string keywordBucket in analysisUIConfig.keywordBuckets)
            {
                string[] words = TextUtils.SplitAndCleanCSV(Localisation.GetText(identifiable.ID + "/" + keywordBucket));
                if (words != null) keywordCache.Add(keywordBucket, words);
            }
            string namedItemsCSV = Localisation.GetText(identifiable.ID + "/nameToRecognise");
            if (!string.IsNullOrEmpty(namedItemsCSV))
            {
                string[] namedItems = TextUtils.SplitAndCleanCSV(namedItemsCSV, false, ',');
                keywordCache.Add("names", namedItems);
            }
        }
        
        /// <summary>
        /// Delegates matching to TextUtils. It returns how many keywords or alternatives were found
        /// and lists them comma-joined in the annotation.
        /// </summary>
        public static int CountKeywordMatchesOrAlternatives(string transcript, string keywordsCSV, out string annotation)
        {
            var foundKeywords = TextUtils.GetKeywordMatchesOrAlternatives(transcript, keywordsCSV);
            annotation = string.Join(",", foundKeywords);
            return foundKeywords.Length;
        }

        /// <summary>
        /// Extension on the transcript string. The localised bucket is split on both '|' and ','
        /// and TextUtils returns a count for each keyword.
        /// </summary>
        public static Dictionary<string, int> CountOccurrencesInKeywordBucket(this string haystack, string keywordBucketLocalisationID)
        {
            // String of keywords returned from Localisation
            string keywordBucket = Localisation.GetText(keywordBucketLocalisationID);

            //  Split the keywordBucket to an array
            string[] keywordArray = TextUtils.SplitAndCleanCSV(keywordBucket, true, '|', ',');

            // Call the count occurrence function
            return TextUtils.CountOccurrencesOf(haystack, keywordArray);
        }
        
        /// <summary>
        /// Strips every whitespace character, including spaces inside IDs, then splits on commas.
        /// For example, " a , b c" becomes "a,bc" and then ["a","bc"]. An empty input yields one
        /// empty-string entry.
        /// </summary>
        public static string[] GetCleanListOfParameters(string scoreCriteriaParameters)
        {
            // Remove all whitespaces in a string
            var pattern = @"\s+";

            // Use Regex.Replace to remove all whitespace
            string cleanedText = System.Text.RegularExpressions.Regex.Replace(scoreCriteriaParameters, pattern, "");
            
            return cleanedText.Split(",");
        }

        /// <summary>
        /// Looks up each listed criterion in the current analysis config and counts those whose
        /// calculated grade matches gradeParameter. CalculatedGrade is used as an index into
        /// gradeTypesInOrder, so it must lie within that array. The list is only kept for its
        /// Count.
        /// </summary>
        public static int CountDetectedBuckets(string scoreCriteriaParameters, ScoreCriteria.GradeType gradeParameter)
        {
            var criteriaParameters = GetCleanListOfParameters(scoreCriteriaParameters);
            
            var scoreCriteriaList = new List<ScoreCriteria>();
            
            foreach (var parameter in criteriaParameters)
            {
                ScoreCriteria scoreCriteria = Singleton<PerformanceAnalysisManager>.Instance.currentAnalysisUIConfig.GetScoreCriteriaByID(parameter);

                if (scoreCriteria.gradeTypesInOrder[scoreCriteria.CalculatedGrade] == gradeParameter)
                    scoreCriteriaList.Add(scoreCriteria); 
            }
            
            return scoreCriteriaList.Count;
        }
        
        /// <summary>
        /// Share of the response spent making eye contact. For example, 3 seconds of gaze over 6
        /// seconds of response gives 0.5. Float division means a zero responseTime gives infinity
        /// or NaN rather than an exception.
        /// </summary>
        public static float EyeContactTimeNormalised(float gazeTime, float responseTime, out string annotation)
        {
            annotation = $"Gaze time {gazeTime} over response time {responseTime}";
            return gazeTime / responseTime;
        }

        public static float GetEyeContactTime()
        {
            // Sums gaze time over every gaze target whose ID is "eyes".
            return GazeTracking.SumGazeTimeForTargets("eyes", false);
        }
        
        /// <summary>
        /// The int count is cast to float before dividing, so 3 of 4 targets gives 0.75 rather than
        /// the integer result 0.
        /// </summary>
        public static float GetGroupEyeContact(int numGazeTargets, int numGazeTargetsLookedAt, out string annotation)
        {
            annotation = $"Total gaze targets excl. user  {numGazeTargets}, eye contact made with {numGazeTargetsLookedAt}";
            return (float)numGazeTargetsLookedAt / numGazeTargets;
        }
        
        /// <summary>
        /// With only the always-present target active, this returns 0.
        /// </summary>
        public static int GetEyeContactCount()
        {
            int count = GazeTracking.CountActiveGazeTargetsOfID("eyes");
            return count - 1; // Account for Them[n=1] player always being present
        }
        
        /// <summary>
        /// Counts "eyes" targets gazed at for at least minEyeContactDuration. It uses the same
        /// target ID as GetEyeContactCount.
        /// </summary>
        public static int GetEyeContactedCount()
        {
            return GazeTracking.CountGazeTargetsWithMinGazeTime("eyes", minEyeContactDuration);
        }

        /// <summary>
        /// Only transcripts of more than five words are evaluated. With five words or fewer the
        /// score is 0 and the annotation says so. The expression reads counts from keywordCache for
        /// the config's buckets, so CacheBucketWords must have run first.
        /// </summary>
        public static float CheckSemantic(string transcript, IIdentifiable identifiable, AnalysisUIConfig analysisUIConfig, string parameters, out string annotation)
        {
            
            if (TextUtils.WordCount(transcript) > 5)
            {
                float semanticResult = SemanticParse(transcript, analysisUIConfig.keywordBuckets, parameters);
                annotation = "SEMANTIC (" + semanticResult + "): " + parameters;
                return semanticResult;
            }
            else
            {
                annotation = "Insufficent words to analyse";
                return 0f;
            }

        }
        
        /// <summary>
        /// Inverts the closed-posture share. For example, 2 seconds closed out of 8 gives 1 - 0.25
        /// = 0.75. The result goes below 0 if the closed time exceeds the response time.
        /// </summary>
        public static float OpenBodyLanguageTimeNormalised(float closedBodyLanguageTime, float responseTime, out string annotation)
        {
            float result = 1f - (closedBodyLanguageTime/responseTime);
            annotation = "BODYLANGUAGE (" + result + "): closedBodyLanguageTime = " + closedBodyLanguageTime + " responseTime = " + responseTime;
            return result;
        }
        
        /// <summary>
        /// Returns 0 when the VR feature is off, without touching the player rig. Otherwise it
        /// returns the mean of the left and right hand targets' MovementCalculation averages.
        /// </summary>
        public static float AverageHandVelocity()
        {
            if (!AppSettings.Features.VR) return 0;
            
            float leftAverage =
                Singleton<Mibeza.VR.PlayerRigManager>.Instance.ActiveRig.leftHandTarget.GetComponent<MovementCalculation>().AverageVelocity();
            float rightAverage =
                Singleton<Mibeza.VR.PlayerRigManager>.Instance.ActiveRig.rightHandTarget.GetComponent<MovementCalculation>().AverageVelocity();
            return (leftAverage + rightAverage) * 0.5f;
        }

        /// <summary>
        /// The int word count is widened to float to match the other scoring helpers.
        /// </summary>
        public static float GetWordCount(string transcript, out string annotation)
        {
            int wordCount = TextUtils.WordCount(transcript);
            annotation = $"Word count: {wordCount}";
            return wordCount;
        }

        /// <summary>
        /// Words per minute. For example, 30 words in 20 seconds gives 30 / (20/60) = 90. The int
        /// word count is divided by a float, so there is no integer truncation.
        /// </summary>
        public static float AverageWordSpeed(string transcript, float responseTimeInSecs, out string annotation)
        {
            // words / (responseTime / 60)
            float avSpeed = (TextUtils.WordCount(transcript) / (responseTimeInSecs / 60f));
            annotation = avSpeed.ToString();
            return avSpeed;
        }
        
        /// <summary>
        /// This and the next two methods pass through to their detector components. Only
        /// GetParticipation also produces an annotation.
        /// </summary>
        public static float GetAverageHeadMovement(HeadMovementDetection headMovement)
        {
            return headMovement.GetHeadMovementAverage();
        }
        public static float GetPowerPoseDuration(PowerPoseDetection powerPose)
        {
            return powerPose.GetPowerPoseDuration();
        }
        public static float GetParticipation(ParticipationDetection participation, out string annotation)
        {
            float participationCount = participation.DetectionResult();
            annotation = $"Participation: {participationCount}";
            return participationCount;
        }

        /// <summary>
        /// Builds a per-word block: the text, its start and end times, then the pitch and volume
        /// samples strictly inside that interval. No buffer is applied, unlike GetMappedIntonation.
        /// Within this class it is only used for the log in GetMappedIntonation.
        /// </summary>
        private static string GetDebugOutput(this VoiceMetadata voiceRecording)
        {
            // Create an output string for debugging
            var output = new System.Text.StringBuilder();

            foreach (var wordTiming in voiceRecording.wordTimings)
            {
                output.Append(wordTiming.text + "\n");
                output.Append(wordTiming.startTime + ",");
                output.Append(wordTiming.endTime + "\n");
                output.Append("Pitch," + string.Join(",", voiceRecording.GetPitchValuesBetween(wordTiming.startTime, wordTiming.endTime).ToList()) + "\n");
                output.Append("DB," + string.Join(",", voiceRecording.GetVolumeValuesBetween(wordTiming.startTime, wordTiming.endTime).ToList()) + "\n");
                output.Append("\n");
            }

            return output.ToString();
        }
        
        /// <summary>
        /// The bounds are exclusive, so a sample exactly at a word's start or end time is left out.
        /// The volume variant below uses the same rule.
        /// </summary>
        private static IEnumerable<float> GetPitchValuesBetween(this VoiceMetadata voiceRecording, float startTime, float endTime) 
            => voiceRecording.pitchTimings.Where(x => x.time > startTime && x.time < endTime).Select(y => y.value);

        private static IEnumerable<float> GetVolumeValuesBetween(this VoiceMetadata voiceRecording, float startTime, float endTime) 
            => voiceRecording.volumeTimings.Where(x => x.time > startTime && x.time < endTime).Select(y => y.value);

        /// <summary>
        /// The averaging is done by VoiceMetadata.GetAverageVolume. This method only adds the
        /// annotation.
        /// </summary>
        public static float GetAverageMicrophoneVolume(VoiceMetadata voiceRecording, out string annotation)
        {
            float averageMicrophoneVolume = voiceRecording.GetAverageVolume();
            annotation = $"Average mic volume: {averageMicrophoneVolume}";
            return averageMicrophoneVolume;
        }
        
        /// <summary>
        /// Returns the population standard deviation of every pitch sample in the recording. Null
        /// pitchTimings leave the list empty, which yields 0.
        /// </summary>
        public static float GetPitchVariation(VoiceMetadata voiceRecording, out string annotation)
        {
            // Return the standard deviation of the pitches
            List<float> pitchValues = new List<float>();
            if (voiceRecording.pitchTimings != null)
            {
                foreach (var pitch in voiceRecording.pitchTimings)
                {
                    pitchValues.Add(pitch.value);
                }
            }
            
            float standardDeviation = (float)CalculateStandardDeviation(pitchValues);
            annotation = $"Pitch standard deviation: {standardDeviation}";
            return standardDeviation;
        }

        /// <summary>
        /// Logs the raw per-word samples, then builds a rich-text report. Each word gets a line
        /// with its underlined text, average pitch (AP), average volume (AV) and pitch standard
        /// deviation (SD), all formatted to whole numbers. A final TSD line gives the standard
        /// deviation over all pitch samples.
        /// </summary>
        public static string GetMappedIntonation(VoiceMetadata voiceRecording)
        {
            string info = "";

            BSLogger.Log("Output = " + GetDebugOutput(voiceRecording));

            foreach (var wordTiming in voiceRecording.wordTimings)
            {
                // The window is widened by 0.05 on each side. A word timed 1.00 to 1.40 accepts
                // samples with time strictly between 0.95 and 1.45.
                float buffer = 0.05f;
                float totalPitch = 0;
                int numPitchSamples = 0;
                List<float> pitches = new List<float>();

                foreach (var pitchSample in voiceRecording.pitchTimings)
                {
                    if (pitchSample.time > (wordTiming.startTime-buffer) && pitchSample.time < (wordTiming.endTime+buffer))
                    {
                        pitches.Add(pitchSample.value);
                        totalPitch += pitchSample.value;
                        numPitchSamples += 1;
                    }
                }
                
                float totalVolume = 0;
                int numVolumeSamples = 0;

                foreach (var volumeSample in voiceRecording.volumeTimings)
                {
                    if (volumeSample.time > (wordTiming.startTime-buffer) && volumeSample.time < (wordTiming.endTime+buffer))
                    {
                        totalVolume += volumeSample.value;
                        numVolumeSamples += 1;
                    }
                }
                // Averages are total divided by sample count. The count is not guarded here,
                // unlike in AnalyseTranscript.
                info += $"\n<u>{wordTiming.text}</u> AP: {totalPitch / numPitchSamples:0} AV: {totalVolume / numVolumeSamples:0} SD: {CalculateStandardDeviation(pitches):0}%\n";
            }
            
            // TSD uses every pitch sample, including samples outside any word window.
            List<float> allPitches = new List<float>();

            foreach (var pitchSample in voiceRecording.pitchTimings)
            {
                allPitches.Add(pitchSample.value);
            }
            info += $"TSD: {CalculateStandardDeviation(allPitches):0}\n";
            
            return info;
        }

        // Method to calculate standard deviation
        private static double CalculateStandardDeviation(List<float> list) {
            double standardDeviation = 0;
            double average = 0;
            // Population standard deviation, dividing by N rather than N-1. For example,
            // [2,4,4,4,5,5,7,9] has mean 5 and variance 4, so it returns 2. An empty list returns
            // 0.
            if (list.Any()) {
                average = list.Average();
                // Getting standard deviation.
                standardDeviation = Math.Sqrt(list.Average(v => Math.Pow(v - average, 2)));
            }
            return standardDeviation;
        }
        
        /// <summary>
        /// Builds one AudioAnalysisData per word timing, holding that word's pitch samples, average
        /// pitch, pitch standard deviation and average volume within the buffered window. It then
        /// colour-codes the transcript. Emphasis takes precedence when both modes are set. With
        /// neither mode set, it returns a plain message.
        /// </summary>
        public static string AnalyseTranscript(bool recogniseEmphasis, bool recogniseRisingInflection, bool usePitchAverage, bool useVolumeAverage, bool useStandardDeviation, float risingInflectionThreshold)
        {
            VoiceMetadata voiceRecording = Singleton<PerformanceAnalysisManager>.Instance.VoiceMetadata;
            List<AudioAnalysisData> audioAnalysisData = new List<AudioAnalysisData>();
            // For each word, we will go through all pitches (1 per 10 ms or 25 ms depending on platform) occuring between the word start and end time;
            // buffer is used to extend recognition range both before and after word
            // average pitch is calculated for all values occurring within time range (written as average)
            // Standard deviation is calculated from all values (written as percentage) but this is normalized per-sentence later on;
            // Volume is only read in-line with the start and end time, but also has an average volume calculation.
            // Because the volume is an average of the whole phrase, it will pick up the same timings as the pitch
            
            // Pros: It splits each word in a sentence into a 'syllable' where it is normalized within that sentence to
            // create a bespoke analysis. That means we can account for the measure in every sentence spoken, which is
            // How the sentence was constructed, and how the speaker read that sentence out, and not relative to the user
            
            // Cons: due to lack of sampling granularity (it's a limitation of the platform), the emphasis will be
            // directed at the first syllable of the word. We will also have to choose an appropriate buffer.
            float buffer = 0.05f;
            foreach (var wordTiming in voiceRecording.wordTimings)
            {
                var audioAnalysis = new AudioAnalysisData();
                float total = 0;
                int num = 0;
                
                foreach (var pitchSample in voiceRecording.pitchTimings)
                {
                    if (pitchSample.time > (wordTiming.startTime-buffer) && pitchSample.time < (wordTiming.endTime+buffer))
                    {
                        audioAnalysis.pitchValues.Add(pitchSample.value);
                        total += pitchSample.value;
                        num += 1;
                    }
                }

                // Words with no pitch samples get an average of 0 instead of dividing by zero.
                // Volume below is handled the same way.
                audioAnalysis.averagePitch = num > 0 ? total / num : 0;
                audioAnalysis.standardDeviation = (float)CalculateStandardDeviation(audioAnalysis.pitchValues);
                float totalVolume = 0;
                int numVolumeSamples = 0;

                foreach (var volumeSample in voiceRecording.volumeTimings)
                {
                    if (volumeSample.time > (wordTiming.startTime-buffer) && volumeSample.time < (wordTiming.endTime+buffer))
                    {
                        totalVolume += volumeSample.value;
                        numVolumeSamples += 1;
                    }
                }
                audioAnalysis.averageVolume = numVolumeSamples > 0 ? totalVolume / numVolumeSamples : 0;
                audioAnalysisData.Add(audioAnalysis);
            }

            // The sentence word counts slice the per-word list into sentences. Their total must
            // not exceed the number of word timings, or GetRange throws.
            int[] wordCountInSentences = TextUtils.GetWordCountInSentences(Singleton<PerformanceAnalysisManager>.Instance.AnalysisData.transcript);

            if (recogniseEmphasis)
            {
                return ColourCodeEmphasisInWords(usePitchAverage, useVolumeAverage, useStandardDeviation, audioAnalysisData, wordCountInSentences);
            }

            if (recogniseRisingInflection)
            {
                return ColourCodeRisingInflectionInWords(risingInflectionThreshold, audioAnalysisData);
            }
        
            return "No analysis mode chosen.";
        }

        /// <summary>
        /// For each word, scores the share of pitch samples followed by a higher one. For example,
        /// [100,110,105,120] has rises at 0→1 and 2→3, giving 2/4 = 0.5. The denominator is the
        /// full sample count, so the last sample can never rise and the ratio stays below 1.
        /// </summary>
        private static string ColourCodeRisingInflectionInWords(float risingInflectionThreshold, List<AudioAnalysisData> audioAnalysisData)
        {
            var risingInflections = new List<float>();
            
            foreach (AudioAnalysisData wordData in audioAnalysisData)
            {
                int risingCount = 0;
            
                // Iterate through pitch values, comparing with the next value
                for (int j = 0; j < wordData.pitchValues.Count; j++)
                {
                    // The j < Count - 1 check stops the last sample from reading past the end of
                    // the list.
                    if (j < wordData.pitchValues.Count - 1 && wordData.pitchValues[j] < wordData.pitchValues[j + 1])
                    {
                        risingCount++;
                    }
                }
            
                // Calculate the ratio of rising pitches to all pitches for the current word
                if (wordData.pitchValues.Count > 0)
                {
                    risingInflections.Add(risingCount / (float)wordData.pitchValues.Count);
                }
                else
                {
                    risingInflections.Add(0f); // To handle edge case where no pitch values are present for a word
                }
            }
            
            return ColourCodeWordsInText(risingInflections, Singleton<PerformanceAnalysisManager>.Instance.AnalysisData.transcript);
        }
        /// <summary>
        /// Min-max normalises each word's pitch, volume and standard deviation within its own
        /// sentence. The loop variable named sentence holds one word's data. Each word's score is
        /// then the mean of the selected normalised measures.
        /// </summary>
        private static string ColourCodeEmphasisInWords(bool usePitchAverage, bool useVolumeAverage, bool useStandardDeviation, List<AudioAnalysisData> audioAnalysisData, int[] wordCountInSentences)
        {
            int currentIndex = 0;
            List<float> normalizedValues = new List<float>();
            for (int i = 0; i < wordCountInSentences.Length; i++)
            {
                // currentIndex is the running start offset of the sentence. Sentence sizes [3,2]
                // give slices starting at 0 and 3.
                if (i > 0)
                {
                    currentIndex += wordCountInSentences[i - 1];
                }
                // Get all scores in this sentence 
                List<AudioAnalysisData> sentenceAudioAnalysisData =
                    audioAnalysisData.GetRange(currentIndex, wordCountInSentences[i]);
                // Get the lowest score in and the highest score in the sentence
                float minAveragePitch = sentenceAudioAnalysisData.Min(data => data.averagePitch);
                float maxAveragePitch = sentenceAudioAnalysisData.Max(data => data.averagePitch);
                float minAverageVolume = sentenceAudioAnalysisData.Min(data => data.averageVolume);
                float maxAverageVolume = sentenceAudioAnalysisData.Max(data => data.averageVolume);
                float minAverageStandardDeviation = sentenceAudioAnalysisData.Min(data => data.standardDeviation);
                float maxAverageStandardDeviation = sentenceAudioAnalysisData.Max(data => data.standardDeviation);
                foreach (AudioAnalysisData sentence in sentenceAudioAnalysisData)
                {
                    // Within a sentence, average pitches 100, 150 and 200 become 0, 0.5 and 1. The
                    // loudest and most varied words likewise map to 1.
                    sentence.normalizedPitch = (sentence.averagePitch - minAveragePitch) / (maxAveragePitch - minAveragePitch);
                    sentence.normalizedVolume = (sentence.averageVolume - minAverageVolume) / (maxAverageVolume - minAverageVolume);
                    sentence.normalizedStandardDeviation = (sentence.standardDeviation - minAverageStandardDeviation) / (maxAverageStandardDeviation - minAverageStandardDeviation);
                }
            }

            foreach (AudioAnalysisData sentence in audioAnalysisData)
            {
                int numAveraging = 0;
                float output = 0;
                if (usePitchAverage)
                {
                    output += sentence.normalizedPitch;
                    numAveraging += 1;
                }

                if (useVolumeAverage)
                {
                    output += sentence.normalizedVolume;
                    numAveraging += 1;
                }
                if (useStandardDeviation)
                {
                    output += sentence.normalizedStandardDeviation;
                    numAveraging += 1;
                }

                // Only the selected measures are averaged. For example, pitch 0.5 with volume 1
                // gives 0.75.
                normalizedValues.Add(output / numAveraging);

            }
            
            return ColourCodeWordsInText(normalizedValues, Singleton<PerformanceAnalysisManager>.Instance.AnalysisData.transcript);
        }
        
        /// <summary>
        /// Wraps each whitespace-separated word in a rich-text colour tag. Word i takes its
        /// brightness from values[i], and words beyond the list get 0. Split() with no arguments
        /// splits on any whitespace, and runs of whitespace produce empty entries that still use up
        /// an index.
        /// </summary>
        private static string ColourCodeWordsInText(List<float> values, String text)
        {
            var textArray = text.Trim().Split(); // Split into words, by whitespace
            
            var taggedString = "";
            for (int i = 0; i < textArray.Length; i++)
            {
                Color c = new Color(0, 127.5f, 127.5f); // Cyan
                // For the base colour RGBToHSV gives hue 0.5 and saturation 1. Only those two are
                // kept, so the oversized channel values do not matter once the brightness is
                // replaced.
                Color.RGBToHSV(c, out float hue, out float saturation, out float value);
                // HSVToRGB(0.5, 1, v) yields (0, v, v). A value of 1 gives #00FFFF and 0 gives
                // #000000.
                c = Color.HSVToRGB(hue, saturation, i < values.Count ? values[i] : 0f);
                taggedString += "<color=#" + ColorUtility.ToHtmlStringRGB(c) + ">" + textArray[i] + "</color> ";
            }

            return taggedString;
        }
        
        /// <summary>
        /// Reads a session state keyed by the criterion's parameters, uses it as a result ID and
        /// expects a ChatResult. The chat exists only if that result is non-null and holds at least
        /// one entry. If ScenarioManager.Instance is null, the ?. chain passes null as the ID.
        /// </summary>
        public static bool TranscriptChatExists(ScoreCriteria scoreCriteria, out string annotation)
        {
            var result = ResultStorage.GetResultById(Singleton<ScenarioManager>.Instance?.currentSession.GetState(scoreCriteria.parameters)) as ChatResult;
            bool chatExists = result != null && result.chat != null && result.chat.Count > 0;
            annotation = $"Chat transcript exists: {chatExists}";
            return chatExists;
        }


        /// <summary>
        /// Polls the LLM request keyed by the criterion's parameters. A missing request, a missing
        /// response or a response of another type sets Failed. Success stores the candidate
        /// feedback and score. Any status other than Success or Failed leaves the criterion
        /// Waiting, so the caller can poll again. The four methods below follow the same pattern.
        /// </summary>
        public static void GetLLMFeedbackResult(ScoreCriteria scoreCriteria, out string annotation)
        {
            var response = LLMManager.Instance.GetLLMRequest(scoreCriteria.parameters)?.response?.Response as LLMResponseUserEvaluation;
            if (response != null)
            {
                if (response.status == LLMResponseStatus.Success)
                {
                    scoreCriteria.completionStatus = ScoreCriteria.Status.Completed;
                    scoreCriteria.resultString = response.data.feedback_for_candidate;
                    scoreCriteria.resultValue = response.data.answer_score;
                    annotation = $"LLM Feedback score {scoreCriteria.resultValue}";
                    return;
                }
                else if (response.status == LLMResponseStatus.Failed)
                {
                    scoreCriteria.completionStatus = ScoreCriteria.Status.Failed;
                    annotation = $"API call failed";
                    return;
                }
            }
            else
            {
                scoreCriteria.completionStatus = ScoreCriteria.Status.Failed;
                annotation = $"API call failed";
                return;
            }
            
            // Reached only for a non-null response whose status is neither Success nor Failed.
            scoreCriteria.completionStatus = ScoreCriteria.Status.Waiting;
            annotation = $"waiting for API response";
        }
        
        /// <summary>
        /// On success it stores only the model example text. resultValue is left unchanged.
        /// </summary>
        public static void GetLLMModelAnswer(ScoreCriteria scoreCriteria, out string annotation)
        {
            var response = LLMManager.Instance.GetLLMRequest(scoreCriteria.parameters)?.response?.Response as LLMResponseUserEvaluation;
            if (response != null)
            {
                if (response.status == LLMResponseStatus.Success)
                {
                    scoreCriteria.completionStatus = ScoreCriteria.Status.Completed;
                    scoreCriteria.resultString = response.data.good_example;
                    annotation = $"LLM Model answer received";
                    return;
                }
                else if (response.status == LLMResponseStatus.Failed)
                {
                    scoreCriteria.completionStatus = ScoreCriteria.Status.Failed;
                    annotation = $"API call failed";
                    return;
                }
            }
            else
            {
                scoreCriteria.completionStatus = ScoreCriteria.Status.Failed;
                annotation = $"API call failed";
                return;
            }
            
            scoreCriteria.completionStatus = ScoreCriteria.Status.Waiting;
            annotation = $"waiting for API response";
        }

        /// <summary>
        /// On success it saves the response under the parameters key and maps the boolean result to
        /// a score of 100 for true or 0 for false. TryParse always succeeds for these two literals.
        /// </summary>
        public static void GetLLMBreakdownCAR(ScoreCriteria scoreCriteria, out string annotation)
        {
            var response = LLMManager.Instance.GetLLMRequest(scoreCriteria.parameters)?.response?.Response as LLMResponseBreakdownCAR;
            if (response != null)
            {
                if (response.status == LLMResponseStatus.Success)
                {
                    response.SaveResponse(scoreCriteria.parameters);
                    scoreCriteria.completionStatus = ScoreCriteria.Status.Completed;
                    float.TryParse(response.data.result ? "100" : "0", out float score);
                    scoreCriteria.resultValue = score;
                    annotation = $"LLM BreakdownCAR received";
                    return;
                }
                else if (response.status == LLMResponseStatus.Failed)
                {
                    scoreCriteria.completionStatus = ScoreCriteria.Status.Failed;
                    annotation = $"API call failed";
                    return;
                }
            }
            else
            {
                scoreCriteria.completionStatus = ScoreCriteria.Status.Failed;
                annotation = $"API call failed";
                return;
            }
            
            scoreCriteria.completionStatus = ScoreCriteria.Status.Waiting;
            annotation = $"waiting for API response";
        }

        /// <summary>
        /// Same flow as GetLLMBreakdownCAR, but it expects a STAR breakdown response.
        /// </summary>
        public static void GetLLMBreakdownSTAR(ScoreCriteria scoreCriteria, out string annotation)
        {
            var response = LLMManager.Instance.GetLLMRequest(scoreCriteria.parameters)?.response?.Response as LLMResponseBreakdownSTAR;
            if (response != null)
            {
                if (response.status == LLMResponseStatus.Success)
                {
                    response.SaveResponse(scoreCriteria.parameters);
                    scoreCriteria.completionStatus = ScoreCriteria.Status.Completed;
                    float.TryParse(response.data.result ? "100" : "0", out float score);
                    scoreCriteria.resultValue = score;
                    annotation = $"LLM BreakdownSTAR received";
                    return;
                }
                else if (response.status == LLMResponseStatus.Failed)
                {
                    scoreCriteria.completionStatus = ScoreCriteria.Status.Failed;
                    annotation = $"API call failed";
                    return;
                }
            }
            else
            {
                scoreCriteria.completionStatus = ScoreCriteria.Status.Failed;
                annotation = $"API call failed";
                return;
            }
            
            scoreCriteria.completionStatus = ScoreCriteria.Status.Waiting;
            annotation = $"waiting for API response";
        }

        /// <summary>
        /// On success it saves the response, and the response itself derives the value and text for
        /// this criterion's ID. These are written straight into the criterion's fields through out
        /// parameters.
        /// </summary>
        public static void GetLLMChatAnalysis(ScoreCriteria scoreCriteria, out string annotation)
        {
            var response = LLMManager.Instance.GetLLMRequest(scoreCriteria.parameters)?.response?.Response as LLMResponseChatAnalysis;
            if (response != null)
            {
                if (response.status == LLMResponseStatus.Success)
                {
                    response.SaveResponse(scoreCriteria.parameters);
                    scoreCriteria.completionStatus = ScoreCriteria.Status.Completed;
                    response.EvaluateResultValue(scoreCriteria.id, out scoreCriteria.resultValue);
                    response.EvaluateResultString(scoreCriteria.id, out scoreCriteria.resultString);
                    annotation = $"LLM LLMResponseChatAnalysis received";
                    return;
                }
                else if (response.status == LLMResponseStatus.Failed)
                {
                    scoreCriteria.completionStatus = ScoreCriteria.Status.Failed;
                    annotation = $"API call failed";
                    return;
                }
            }
            else
            {
                scoreCriteria.completionStatus = ScoreCriteria.Status.Failed;
                annotation = $"API call failed";
                return;
            }
            
            scoreCriteria.completionStatus = ScoreCriteria.Status.Waiting;
            annotation = $"waiting for API response";
        }

        
    }

}
