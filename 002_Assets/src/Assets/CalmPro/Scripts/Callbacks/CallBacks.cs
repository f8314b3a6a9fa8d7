/*
 * Declares the three gender values (Male, Female, Other) in the Analytics namespace.
 */
using UnityEngine;

namespace Analytics {
	public enum UserGenders {
		Male, Female, Other
	}
}
