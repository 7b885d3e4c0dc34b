/*
 * Declares a component with no fields or methods of its own.
 */
using UnityEngine;
namespace UMA
{
	public class UMASlot2Mesh : MonoBehaviour
	{
    }
}
