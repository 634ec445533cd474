/*
 * Models a form definition and its fields. FormBuilder carries both formFields as text and
 * formFieldsList as typed FormField objects, and nothing here keeps the two in step. Each field
 * nests its options, its properties (including transition rules) and its required, disabled and
 * hidden states.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelmeTor.Common.Hub.Fulcrum {
	public class FormBuilder {
		public string title;
		public string internalName;
		public string description;
		public int version;
		public int issueDefinitionStatus;
		public int issueDefinitionType;
		public int issueTypeId;
		public string issueTypeDisplayName;
		public string issueTypeCode;
		public string formFields;
		public string uniqueId;
		public bool isAssignable;
		public int visibility;
		public List<FormField> formFieldsList;
	}

	public class FormField {
		public string id;
		public string element;
		public string text;
		public string sublabel;
		public string binding;
		public bool disable;
		public string field_name;
		public string label;
		public List<FormFieldOptions> options;
		public int mode;
		public int orderIndex;
		/// <summary>
		/// properties and states are separate objects, so either one is null when the JSON omits
		/// it.
		/// </summary>
		public FormFieldProperties properties;
		public FormFieldStates states;

		/// <summary>
		/// Left null when the JSON has no default value.
		/// </summary>
		public string defaultValue;
	}

	public class FormFieldOptions {
		public string id;
		public string key;
		public string label;
		public string value;
		public string color;
		public bool isDynamic;
		public bool isDefault;
		public string text;
		public List<string> assignToRoles;
		public string resolution;
		public bool allowPrivateComments;
		public string weight; // - should be int but API has it as a string
		public bool allowRelatedIssues;
	}

	public class FormFieldStates {
		public bool isRequired;
		public bool isDisabled;
		public bool isHidden;
	}

	public class FormFieldProperties {
		public string name;
		public string label;
		public FormFieldPropertiesTransitionRules transitionRules;
	}

	public class FormFieldPropertiesTransitionRules {
		/// <summary>
		/// Maps each string key to its own list of FormFieldOptions; when the JSON omits the block,
		/// transitions stays null.
		/// </summary>
		public Dictionary<string, List<FormFieldOptions>> transitions;
	}

}
