using UnityEngine;

// シーン管理（Global.scene の型。メンバーはまだ使われていない）
public class SceneManager : MonoBehaviour
{
}
