using UnityEngine;

namespace BrisaFen.Editor.Prefabs
{
	/// <summary>
	/// Identifies the object it sits on. The value is made once, when first read, and kept after.
	/// </summary>
	public class Guid : MonoBehaviour
	{
		[SerializeField] private string _value;

		public string Value
		{
			get
			{
				if (string.IsNullOrEmpty(_value))
				{
					_value = System.Guid.NewGuid().ToString("N");
				}
				return _value;
			}
		}

		public override string ToString()
		{
			return Value;
		}
	}
}
