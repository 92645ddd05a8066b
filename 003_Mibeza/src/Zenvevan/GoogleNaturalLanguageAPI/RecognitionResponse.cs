/*
 * Declares plain data types that mirror the requests and responses of the Google Cloud Natural
 * Language REST API. There are enums for the API's fixed value sets, request types that wrap a
 * Document with an encoding choice, and response types built from entities, sentences, tokens,
 * sentiment and categories. None of the types holds logic. Their public field names match the
 * API's JSON keys, and most enum members carry explicit numbers, with 0 as the unknown or
 * unspecified value.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenvevan.GoogleNaturalLanguageAPI {
	using UnityEngine;
	using UnityEngine.Networking;
	using System.Collections.Generic;
	
	/// <summary>
	/// Groups the API's enum types so they are referred to as Enumerators.Name.
	/// </summary>
	public class Enumerators {
		/// <summary>
		/// Dependency-parse labels read into DependencyEdge.label. Existing numbers must stay as
		/// they are when members are added, since each value is tied to its name.
		/// </summary>
		public enum Label { UNKNOWN = 0, ABBREV = 1, ACOMP = 2, ADVCL = 3, ADVMOD = 4, AMOD = 5, APPOS = 6, ATTR = 7, AUX = 8,
			AUXPASS = 9, CC = 10, CCOMP = 11, CONJ = 12, CSUBJ = 13, CSUBJPASS = 14, DEP = 15, DET = 16, DISCOURSE = 17,
			DOBJ = 18, EXPL = 19, GOESWITH = 20, IOBJ = 21, MARK = 22, MWE = 23, MWV = 24, NEG = 25, NN = 26, NPADVMOD = 27,
			NSUBJ = 28, NSUBJPASS = 29, NUM = 30, NUMBER = 31, P = 32, PARATAXIS = 33, PARTMOD = 34, PCOMP = 35, POBJ = 36,
			POSS = 37, POSTNEG = 38, PRECOMP = 39, PRECONJ = 40, PREDET = 41, PREF = 42, PREP = 43, PRONL = 44, PRT = 45,
			PS = 46, QUANTMOD = 47, RCMOD = 48, RCMODREL = 49, RDROP = 50, REF = 51, REMNANT = 52, REPARANDUM = 53, ROOT = 54,
			SNUM = 55, SUFF = 56, TMOD = 57, TOPIC = 58, VMOD = 59, VOCATIVE = 60, XCOMP = 61, SUFFIX = 62, TITLE = 63,
			ADVPHMOD = 64, AUXCAUS = 65, AUXVV = 66, DTMOD = 67, FOREIGN = 68, KW = 69, LIST = 70, NOMC = 71, NOMCSUBJ = 72,
			NOMCSUBJPASS = 73, NUMC = 74, COP = 75, DISLOCATED = 76, ASP = 77, GMOD = 78, GOBJ = 79, INFMOD = 80, MES = 81,
			NCOMP = 82 }
		
		/// <summary>
		/// Coarse part-of-speech tag of a token, read into PartOfSpeech.tag.
		/// </summary>
		public enum Tag { UNKNOWN = 0, ADJ = 1, ADP = 2, ADV = 3, CONJ = 4, DET = 5, NOUN = 6, NUM = 7, PRON = 8, PRT = 9,
			PUNCT = 10, VERB = 11, X = 12, AFFIX = 13 }
		
		/// <summary>
		/// This and the enums through Voice are the morphology fields of PartOfSpeech. Each has an
		/// unknown member at 0, which is also what an unset enum field holds by default.
		/// </summary>
		public enum Aspect { ASPECT_UNKNOWN = 0, PERFECTIVE = 1, IMPERFECTIVE = 2, PROGRESSIVE = 3 }
		
		public enum Case { CASE_UNKNOWN = 0, ACCUSATIVE = 1, ADVERBIAL = 2, COMPLEMENTIVE = 3, DATIVE = 4, GENITIVE = 5,
			INSTRUMENTAL = 6, LOCATIVE = 7, NOMINATIVE = 8, OBLIQUE = 9, PARTITIVE = 10, PREPOSITIONAL = 11, REFLEXIVE_CASE = 12,
			RELATIVE_CASE = 13, VOCATIVE = 14 }
		
		public enum Form { FORM_UNKNOWN = 0, ADNOMIAL = 1, AUXILIARY = 2, COMPLEMENTIZER = 3, FINAL_ENDING = 4, GERUND = 5,
			REALIS = 6, IRREALIS = 7, SHORT = 8, LONG = 9, ORDER = 10, SPECIFIC = 11 }
		
		public enum Gender { GENDER_UNKNOWN = 0, FEMININE = 1, MASCULINE = 2, NEUTER = 3 }
		
		public enum Mood { MOOD_UNKNOWN = 0, CONDITIONAL_MOOD = 1, IMPERATIVE = 2, INDICATIVE = 3, INTERROGATIVE = 4,
			JUSSIVE = 5, SUBJUNCTIVE = 6 }
		
		public enum Number { NUMBER_UNKNOWN = 0, SINGULAR = 1, PLURAL = 2, DUAL = 3 }
		
		public enum Person { PERSON_UNKNOWN = 0, FIRST = 1, SECOND = 2, THIRD = 3, REFLEXIVE_PERSON = 4 }
		
		public enum Proper { PROPER_UNKNOWN = 0, PROPER = 1, NOT_PROPER = 2 }
		
		public enum Reciprocity { RECIPROCITY_UNKNOWN = 0, RECIPROCAL = 1, NON_RECIPROCAL = 2 }
		
		public enum Tense { TENSE_UNKNOWN = 0, CONDITIONAL_TENSE = 1, FUTURE = 2, PAST = 3, PRESENT = 4, IMPERFECT = 5, PLUPERFECT = 6 }
		
		public enum Voice { VOICE_UNKNOWN = 0, ACTIVE = 1, CAUSATIVE = 2, PASSIVE = 3 }
		
		/// <summary>
		/// Whether a Document's text is plain text or HTML; 0 leaves it unspecified.
		/// </summary>
		public enum DocumentType { TYPE_UNSPECIFIED = 0, PLAIN_TEXT = 1, HTML = 2 }
		
		/// <summary>
		/// Sets the unit the API uses to count character offsets such as TextSpan.beginOffset.
		/// </summary>
		public enum EncodingType { NONE = 0, UTF8 = 1, UTF16 = 2, UTF32 = 3 }
		
		public enum EntityMentionType { TYPE_UNKNOWN = 0, PROPER = 1, COMMON = 2 }
		
		public enum EntityType { UNKNOWN = 0, PERSON = 1, LOCATION = 2, ORGANIZATION = 3, EVENT = 4, WORK_OF_ART = 5, CONSUMER_GOOD = 6, OTHER = 7 }
		
		/// <summary>
		/// zh_Hant uses an underscore because a C# identifier cannot contain the hyphen of zh-Hant.
		/// Document.language is a plain string, not this enum.
		/// </summary>
		public enum Language { zh = 0, zh_Hant = 1, en = 2, fr = 3, de = 4, it = 5, ja = 6, ko = 7, pt = 8, es = 9 }
		
		/// <summary>
		/// Has one member per request class below. With no explicit values, they number 0 to 5 in
		/// the order written.
		/// </summary>
		public enum GoogleCloudRequestType { ANALYZE_ENTITIES_REQUEST, ANALYZE_ENTITY_SENTIMENT_REQUEST, ANALYZE_SENTIMENT_REQUEST, ANALYZE_SYNTAX_REQUEST, ANNOTATE_TEXT_REQUEST, CLASSIFY_TEXT_REQUEST }
	}
	
	/// <summary>
	/// This and the next three request types share the same two fields and differ only in type.
	/// </summary>
	public class AnalyzeEntitiesRequest {
		public Document document;
		
		public Enumerators.EncodingType encodingType;
	}
	
	public class AnalyzeEntitySentimentRequest {
		public Document document;
		
		public Enumerators.EncodingType encodingType;
	}
	
	public class AnalyzeSentimentRequest {
		public Document document;
		
		public Enumerators.EncodingType encodingType;
	}
	
	public class AnalyzeSyntaxRequest {
		public Document document;
		
		public Enumerators.EncodingType encodingType;
	}
	
	/// <summary>
	/// Asks for several analyses in one call; features selects which ones run.
	/// </summary>
	public class AnnotateTextRequest {
		public Document document;
		
		public Features features;
		
		public Enumerators.EncodingType encodingType;
	}
	
	/// <summary>
	/// Has no encodingType, since its response holds only categories and no text offsets.
	/// </summary>
	public class ClassifyTextRequest {
		public Document document;
	}
	
	/// <summary>
	/// Base for the two ways of supplying text. With nothing assigned, type is TYPE_UNSPECIFIED
	/// (0).
	/// </summary>
	public class Document {
		public Enumerators.DocumentType type;
		
		public string language;
	}
	
	/// <summary>
	/// Names text stored in Google Cloud Storage by URI instead of sending the text itself.
	/// </summary>
	public class GCSDocument : Document {
		public string gcsContentUri;
	}
	
	/// <summary>
	/// Carries the text to analyse inline in content.
	/// </summary>
	public class LocalDocument : Document {
		public string content;
	}
	
	/// <summary>
	/// salience is the entity's relative importance within the text, and metadata maps extra keys
	/// to string values.
	/// </summary>
	public class Entity {
		public string name;
		
		public Enumerators.EntityType type;
		
		public double salience;
		
		public EntityMention[] mentions;
		
		public Sentiment sentiment;
		
		public Dictionary<string, string> metadata;
	}
	
	public class EntityMention {
		public TextSpan text;
		
		public Enumerators.EntityMentionType type;
		
		public Sentiment sentiment;
	}
	
	/// <summary>
	/// score is the sentiment's polarity and magnitude its overall strength, regardless of
	/// polarity.
	/// </summary>
	public class Sentiment {
		public double magnitude;
		
		public double score;
	}
	
	/// <summary>
	/// beginOffset counts from the start of the document text, in the unit set by the request's
	/// encodingType.
	/// </summary>
	public class TextSpan {
		public string content;
		
		public double beginOffset;
	}
	
	public class Sentence {
		public TextSpan text;
		
		public Sentiment sentiment;
	}
	
	/// <summary>
	/// lemma is the dictionary form of the token's word.
	/// </summary>
	public class Token {
		public TextSpan text;
		
		public PartOfSpeech partOfSpeech;
		
		public DependencyEdge dependencyEdge;
		
		public string lemma;
	}
	
	public class PartOfSpeech {
		public Enumerators.Tag tag;
		
		public Enumerators.Aspect aspect;
		
		public Enumerators.Case @case;
		
		public Enumerators.Form form;
		
		public Enumerators.Gender gender;
		
		public Enumerators.Mood mood;
		
		public Enumerators.Number number;
		
		public Enumerators.Person person;
		
		public Enumerators.Proper proper;
		
		public Enumerators.Reciprocity reciprocity;
		
		public Enumerators.Tense tense;
		
		public Enumerators.Voice voice;
	}
	
	/// <summary>
	/// headTokenIndex is the position, within the response's tokens array, of the token this one
	/// depends on.
	/// </summary>
	public class DependencyEdge {
		public double headTokenIndex;
		
		public Enumerators.Label label;
	}
	
	/// <summary>
	/// Each flag turns one analysis on for AnnotateTextRequest; any flag left unset is false.
	/// </summary>
	public class Features {
		public bool extractSyntax;
		
		public bool extractEntities;
		
		public bool extractDocumentSentiment;
		
		public bool extractEntitySentiment;
	}
	
	/// <summary>
	/// name is the category's path, and confidence is the classifier's certainty for it.
	/// </summary>
	public class ClassificationCategory {
        public string name;
        public double confidence;
	}
	
	/// <summary>
	/// language is the code the API used for the text.
	/// </summary>
	public class AnalyzeEntitiesResponse {
		public Entity[] entities;
		
		public string language;
	}
	
	public class AnalyzeEntitySentimentResponse {
		public Entity[] entities;
		
		public string language;
	}
	
	public class AnalyzeSentimentResponse {
		public Sentiment documentSentiment;
		
		public string language;
		
		public Sentence[] sentences;
	}
	
	public class AnalyzeSyntaxResponse {
		public Token[] tokens;
		
		public Sentence[] sentences;
		
		public string language;
	}
	
	/// <summary>
	/// Combines the fields of the single-purpose responses; which of them are present depends on
	/// the Features that were sent.
	/// </summary>
	public class AnnotateTextResponse {
		public Token[] tokens;
		public Sentence[] sentences;
		public Entity[] entities;
		public Sentiment documentSentiment;
		public string language;
		public ClassificationCategory[] categories;
	}
	
	public class ClassifyTextResponse {
		public ClassificationCategory[] categories;
	}
}
