// Stand-in for Cinemachine: virtual camera priority and look-at target, and the free-look camera's
// vertical axis, driven by its own input value or by a CinemachineInputProvider beside it.
using UnityEngine;
using UnityEngine.InputSystem;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public int Priority = 10;
        public Transform LookAt;
    }

    [System.Serializable]
    public struct AxisState
    {
        public float Value;
        public float m_MaxSpeed;
        public float m_InputAxisValue;
    }

    public class CinemachineInputProvider : MonoBehaviour
    {
        /// <summary>The look action; its y drives the free-look vertical axis.</summary>
        public InputActionReference XYAxis;
    }

    public class CinemachineFreeLook : MonoBehaviour
    {
        public AxisState m_YAxis = new AxisState { Value = 0.5f, m_MaxSpeed = 2f };

        void Update()
        {
            var provider = GetComponent<CinemachineInputProvider>();
            if (provider != null && provider.enabled)
                m_YAxis.m_InputAxisValue = provider.XYAxis == null ? 0f : provider.XYAxis.action.ReadValue<Vector2>().y;
            m_YAxis.Value = Mathf.Clamp01(m_YAxis.Value + m_YAxis.m_InputAxisValue * m_YAxis.m_MaxSpeed * Time.deltaTime);
        }
    }
}
