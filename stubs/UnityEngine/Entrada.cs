// Stand-in simple del motor Unity (no es Unity): la entrada de este cuadro, que pone el reproductor
// (o una prueba) a través de Motor.
namespace UnityEngine
{
    public enum KeyCode { B, Escape, M, Q, R, Space }

    public static class Input
    {
        /// <summary>Píxeles de pantalla con el origen abajo a la izquierda.</summary>
        public static Vector3 mousePosition => new Vector3(Motor.raton.x, Screen.height - Motor.raton.y, 0f);

        /// <summary>Solo en el cuadro del clic izquierdo.</summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && Motor.clicAhora;

        /// <summary>Solo en el cuadro en que se aprieta.</summary>
        public static bool GetKeyDown(KeyCode key) => Motor.teclasAhora.Contains(key);

        /// <summary>-1, 0 o 1 mientras se mantienen las flechas.</summary>
        public static float GetAxisRaw(string axisName) =>
            axisName == "Horizontal" ? Motor.ejeH : axisName == "Vertical" ? Motor.ejeV : 0f;
    }
}
