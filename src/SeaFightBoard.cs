using MathBase;
using UnityEngine;
