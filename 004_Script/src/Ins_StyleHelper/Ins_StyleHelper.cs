/*
 * Static helpers for a document editor: they map arrowhead styles to dropdown icon names, write
 * vectors as space-separated text, convert lengths between millimetres, inches and pixels, size
 * part preview textures, map a submodel item scale to and from a slider position, and filter
 * characters typed into UIInput fields. The classes keep no instance state. LengthUnit conversion
 * reads the static PaperSize_PPI, so changing that field at runtime changes every later pixel
 * result. Each unit has a factor relative to millimetres, and a conversion divides by the source
 * factor and then multiplies by the target factor.
 */
using System;
using UnityEngine;

namespace Ins_StyleHelper
{
/**
   * @brief ArrowheadStyle 관리 클래 스
   * 
   * ArrowheadStyle 관련 유틸리티 함수들을 제공합니다.
   */
    public class ArrowStyle
    {
        /**
         * @brief ArrowheadStyle의 드롭다운 아이콘 이름 반환
         * @param type 드롭다운 아이콘 이름을 가져올 ArrowheadStyle 타입
         * @return 해당 ArrowheadStyle의 드롭다운 아이콘 이름
         */
        public static string GetArrowStyleDropdownIconName(ArrowStyleT type)
        {
            // Values that are not listed fall back to the filled-triangle icon, the same name that
            // TriangleFilled returns, so the dropdown always gets a non-empty name.
            switch (type)
            {
            case ArrowStyleT.NoHeads:
                return "arrow-head-nohead-dropdown";
            case ArrowStyleT.TriangleEmpty:
                return "arrow-head-triangle-empty-dropdown";
            case ArrowStyleT.TriangleFilled:
                return "arrow-head-triangle-filled-dropdown";
            case ArrowStyleT.RectangleEmpty:
                return "arrow-head-rectangle-empty-dropdown";
            case ArrowStyleT.RectangleFilled:
                return "arrow-head-rectangle-filled-dropdown";
            case ArrowStyleT.CircleEmpty:
                return "arrow-head-circle-empty-dropdown";
            case ArrowStyleT.CircleFilled:
                return "arrow-head-circle-filled-dropdown";
            case ArrowStyleT.Line:
                return "arrow-head-line-dropdown";
            default:
                return "arrow-head-triangle-filled-dropdown";
            }
        }
    }


    /**
     * @brief 문자열 형식 지정을 위한 유틸리티 클래스
     */
    public class StringFormatter
    {
        /**
         * @brief Vector4를 문자열로 변환
         * @param vec 변환할 Vector4 객체
         * @return Vector4를 나타내는 문자열
         */
        public static string Vector4(Vector4 vec)
        {
            // Each component is formatted with the current culture, so where the decimal separator
            // is a comma, 1.5 prints as 1,5. Components are separated by single spaces, so (1,
            // 2.5, 0, 1) gives "1 2.5 0 1".
            return string.Format("{0} {1} {2} {3}", vec.x, vec.y, vec.z, vec.w);
        }

        /**
         * @brief Vector2를 문자열로 변환
         * @param vec 변환할 Vector2 객체
         * @return Vector2를 나타내는 문자열
         */
        public static string Vector2(Vector2 vec)
        {
            // Uses the same format as the Vector4 overload with two components, so (3, 4) gives "3
            // 4".
            return string.Format("{0} {1}", vec.x, vec.y);
        }
    }

    /**
     * @brief 길이 단위 관리 클래스
     * 
     * 다양한 단위(밀리, 인치, 픽셀) 간의 변환 및 관련 유틸리티 함수를 제공합니다.
     */
    public class LengthUnit
    {
        /// <summary>
        /// Pixels per inch used for the pixel factor. The field is static and writable, so each
        /// conversion to or from Pixels uses whatever value it holds at call time.
        /// </summary>
        public static float PaperSize_PPI = 72; // 72PPI 기준
        public const int DisplayFractionalDigits = 3;
        public static float PointsPerInch = 72f;
        /// <summary>
        /// Millimetre-to-inch factor. Its reciprocal, about 25.4, is what GetMultiplier(Inches,
        /// Millimeters) yields.
        /// </summary>
        public const float PaperSize_MmToInches = 0.03937008f; // 1mm = 0.03937008in
        
        /**
         * @brief 단위 타입에 따른 단위 문자열 반환
         * @param type 단위 타입
         * @return 해당 단위의 문자열
         */
        public static string GetUnitString(LengthUnitT type)
        {
            // Any value outside the three listed units throws ArgumentOutOfRangeException instead
            // of returning a default string. GetLengthType maps these strings back to the enum.
            switch (type)
            {
                case LengthUnitT.Inches:
                    return "in";
                case LengthUnitT.Millimeters:
                    return "mm";
                case LengthUnitT.Pixels:
                    return "px";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        /**
         * @brief 단위 문자열에 따른 단위 타입 반환
         * @param unitString 단위 문자열
         * @return 해당 단위의 타입
         */
        public static LengthUnitT GetLengthType(string unitString)
        {
            // Matching is exact and case-sensitive, so "IN" and " mm" fall through to Pixels, as
            // does any string other than "in" or "mm". A null unitString throws
            // NullReferenceException here.
            if (unitString.Equals("in"))
            {
                return LengthUnitT.Inches;
            }

            if (unitString.Equals("mm"))
            {
                return LengthUnitT.Millimeters;
            }

            unitString.Equals("px");
            return LengthUnitT.Pixels;
        }

        /**
         * @brief 단위 타입에 따른 변환 계수 반환
         * @param type 단위 타입
         * @return 해당 단위의 변환 계수
         */
        private static float GetMultiplier(LengthUnitT type)
        {
            // Returns how many target units make one millimetre. Millimeters and any unlisted
            // value keep 1, Inches gives 0.03937008, and Pixels gives 0.03937008 * 72 ≈ 2.8346 at
            // the default PPI.
            float coefficient = 1.0f;
            switch (type)
            {
                case LengthUnitT.Inches:
                    coefficient = PaperSize_MmToInches;
                    break;
                case LengthUnitT.Pixels:
                    coefficient = PaperSize_MmToInches * PaperSize_PPI;
                    break;
            }

            return coefficient;
        }
        
        /**
         * @brief 단위 타입 간 변환 계수 반환
         * @param fromType 원래 단위 타입
         * @param toType 변환할 단위 타입
         * @return 변환 계수
         */
        public static float GetMultiplier(LengthUnitT fromType, LengthUnitT toType)
        {
            // Returns exactly 1 without the divide-then-multiply round trip, which in float need
            // not come back to exactly 1.
            if (fromType == toType)
            {
                return 1.0f;
            }
            
            // Converts through millimetres: 1 / from-factor turns one source unit into
            // millimetres, and the to-factor turns that into target units. For example, Inches to
            // Millimeters is 1 / 0.03937008 * 1 ≈ 25.4, and Pixels to Millimeters is 1 / 2.8346 ≈
            // 0.3528.
            return 1 / GetMultiplier(fromType) * GetMultiplier(toType);
        }

        /**
         * @brief 단위 변환 수행
         * @param value 변환할 값
         * @param fromType 원래 단위 타입
         * @param toType 변환할 단위 타입
         * @param fractionalDigits 소수점 이하 자리수
         * @return 변환된 값
         */
        public static float ConvertUnits(float value, LengthUnitT fromType, LengthUnitT toType, int fractionalDigits = -1)
        {
            // Multiplies by the factor for the unit pair, then rounds. A Pixels target always
            // rounds to whole numbers, overriding any fractionalDigits the caller passed. For
            // other targets, the default -1 means no rounding. Example: 10 mm to Pixels is 10 *
            // 2.8346 = 28.346, which rounds to 28.
            float coefficient = GetMultiplier(fromType, toType);
            float resultValue = value * coefficient;
            if (toType == LengthUnitT.Pixels)
            {
                fractionalDigits = 0;
            }

            if (fractionalDigits >= 0)
            {
                // Math.Round with a digit count rounds midpoints to even, so 2.5 px becomes 2 and
                // 3.5 px becomes 4. The value is widened to double for rounding and narrowed back
                // to float.
                resultValue = (float)Math.Round(resultValue, fractionalDigits);
            }

            return resultValue;
        }
        /**
         * @brief 밀리미터에서 픽셀로 단위 변환
         * @param value 변환할 값
         * @param fractionalDigits 소수점 이하 자리수
         * @return 변환된 값
         */
        public static float ConvertUnitsFromMiliToPixel(float value, int fractionalDigits = -1)
        {
            // The target is Pixels, so any fractionalDigits passed here has no effect and the
            // result is always a whole number.
            return ConvertUnits(value, LengthUnitT.Millimeters, LengthUnitT.Pixels, fractionalDigits);
        }
        
        /**
         * @brief 픽셀에서 밀리미터로 단위 변환
         * @param value 변환할 값
         * @param fractionalDigits 소수점 이하 자리수
         * @return 변환된 값
         */
        public static float ConvertUnitsFromPixelToMili(float value, int fractionalDigits = -1)
        {
            // Example: 100 px is 100 / 2.8346 ≈ 35.278 mm, which becomes 35.3 with
            // fractionalDigits 1.
            return ConvertUnits(value, LengthUnitT.Pixels, LengthUnitT.Millimeters, fractionalDigits);
        }

        /// <summary>
        /// Applies the float overload's rule to x and y with one shared factor, so both components
        /// are rounded to the same number of digits.
        /// </summary>
        public static Vector2 ConvertUnits(Vector2 value, LengthUnitT fromType, LengthUnitT toType, int fractionalDigits = -1)
        {
            float coefficient = GetMultiplier(fromType, toType);
            float resultX = value.x * coefficient;
            float resultY = value.y * coefficient;
            if (toType == LengthUnitT.Pixels)
            {
                fractionalDigits = 0;
            }
            
            if (fractionalDigits >= 0)
            {
                resultX = (float)Math.Round(resultX, fractionalDigits);
                resultY = (float)Math.Round(resultY, fractionalDigits);
            }

            return new Vector2(resultX, resultY);
        }
        /// <summary>
        /// Four-component form of the same conversion. All components share the factor and the
        /// rounding rule, including the forced whole numbers for a Pixels target.
        /// </summary>
        public static Vector4 ConvertUnits(Vector4 value, LengthUnitT fromType, LengthUnitT toType, int fractionalDigits = -1)
        {
            float coefficient = GetMultiplier(fromType, toType);
            float resultX = value.x * coefficient;
            float resultY = value.y * coefficient;
            float resultZ = value.z * coefficient;
            float resultW = value.w * coefficient;
            if (toType == LengthUnitT.Pixels)
            {
                fractionalDigits = 0;
            }
            
            if (fractionalDigits >= 0)
            {
                resultX = (float)Math.Round(resultX, fractionalDigits);
                resultY = (float)Math.Round(resultY, fractionalDigits);
                resultZ = (float)Math.Round(resultZ, fractionalDigits);
                resultW = (float)Math.Round(resultW, fractionalDigits);
            }

            return new Vector4(resultX, resultY, resultZ, resultW);
        }
    }

    public class PreviewTexture
    {
        /// <summary>
        /// Estimates the on-screen size of a part preview. It builds a camera setup from the model
        /// bounds and a stored angle offset, asks Ins_RenderTextureWorldExtension.Current for the
        /// part's screen rect, and scales that rect's size by the document height.
        /// </summary>
        public static Vector2 CalculateTextureSize(LDrawPart part, float scale)
        {
            LDrawModel model = part.Model;
            CameraControlInfo target = new CameraControlInfo();
            // Pads each bounds axis by 4, so a 20x20x20 model is treated as 24x24x24, with a
            // diagonal of about 41.57. This padded size only feeds zoomDistance.
            Vector3 size = model.Bounds.size + new Vector3(4f, 4f, 4f);
            // Angle offsets are stored in degrees and converted to radians. The model's own
            // PartInfo is used when its offset is non-zero; otherwise the offset is looked up by
            // part name through PartIdInfoManager.
            if (model.PartInfo != null && model.PartInfo.RenderAngleOffset != Vector3.zero)
            {
                target.rotationForModel_x = (float) model.PartInfo.RenderAngleOffset.x * ((float) Math.PI / 180f);
                target.rotationForModel_y = (float) model.PartInfo.RenderAngleOffset.y * ((float) Math.PI / 180f);
                target.rotationForModel_z = (float) model.PartInfo.RenderAngleOffset.z * ((float) Math.PI / 180f);
            }
            else
            {
                PartInfo lDrawPartInfoItemFromLDrawItemNo =
                    PartIdInfoManager.Instance.GetCustomPreviewAngleFromLDrawItemNo(part.PartName);
                target.rotationForModel_x = (float)lDrawPartInfoItemFromLDrawItemNo.RenderAngleOffset.x *
                                            ((float)Math.PI / 180f);
                target.rotationForModel_y = (float)lDrawPartInfoItemFromLDrawItemNo.RenderAngleOffset.y *
                                            ((float)Math.PI / 180f);
                target.rotationForModel_z = (float)lDrawPartInfoItemFromLDrawItemNo.RenderAngleOffset.z *
                                            ((float)Math.PI / 180f);
            }
            target.targetPos = model.Bounds.center;
            // Camera distance is ten times the padded diagonal but never below 100. The 24-unit
            // cube above gives about 415.7.
            target.zoomDistance = Mathf.Max(100f, size.magnitude * 10f);
            // Orthographic scale is inversely proportional to scale: scale 2 gives 275 and scale
            // 0.5 gives 1100.
            target.orthographicScale = 550f / scale;
            // The rect size is multiplied by DocumentHeight cast to float. For example, a rect of
            // 0.1 by 0.05 with DocumentHeight 800 yields (80, 40).
            return Ins_RenderTextureWorldExtension.Current.GetScreenRectForPart(part, target, 1).size * (float)Ins_InsData.Current.DocumentHeight;
        }

        /// <summary>
        /// Estimate that needs no rendering: width and height are weighted sums of the size axes
        /// times scale, each at least 2. Example: size (10,10,10) at scale 1 gives width 8.5 + 4 =
        /// 12.5 and height 3.5 + 4.2 + 6 = 13.7.
        /// </summary>
        public static Vector2 CalculateTextureSize(Vector3 size, float scale)
        {
            float x = Math.Max((size.x * 0.85f + size.z * 0.4f) * scale, 2f);
            float num = Math.Max((size.x * 0.35f + size.z * 0.42f + size.y * 0.6f) * scale, 2f);
            return new Vector2(x, num);
        }

        /// <summary>
        /// Weighted sum of the bounds axes divided by orthographicScale. Size (10,10,10) with the
        /// default 1 gives 3.5 + 3.5 + 5 = 12, and orthographicScale 2 halves that to 6.
        /// </summary>
        public static float CalculateCameraOrthographicSize(LDrawPart part, float orthographicScale = 1f)
        {
            Vector3 size = part.Model.Bounds.size;
            return (size.x * 0.35f + size.z * 0.35f + size.y * 0.5f) / orthographicScale;
        }
    }
    
    public class SubmodelPreview {
        /// <summary>
        /// Item scale is a power of 2 with an exponent in [-3, 3], so ITEM_SCALE_MIN is 0.125 and
        /// ITEM_SCALE_MAX is 8.
        /// </summary>
        public const float ITEM_SCALE_BASE = 2f;
        public const float ITEM_SCALE_EXPONENT_MIN = -3f;
        public const float ITEM_SCALE_EXPONENT_MAX = 3f;
        public static readonly float ITEM_SCALE_MIN = Mathf.Pow(2, ITEM_SCALE_EXPONENT_MIN);
        public static readonly float ITEM_SCALE_MAX = Mathf.Pow(2, ITEM_SCALE_EXPONENT_MAX);
        
        // LDD itemScale 해석값 변환
        public static float CalculateSliderValueFromScale(float scale) {
            // Clamps to [0.125, 8], which also keeps zero or negative input away from the
            // logarithm. It then maps log2 of the scale linearly, with 0.5 at scale 1: scale 2
            // gives 0.75, scale 8 gives 1.25 and scale 0.125 gives -0.25, so results can lie
            // outside 0..1.
            scale = Mathf.Max(ITEM_SCALE_MIN, Mathf.Min(scale, ITEM_SCALE_MAX));
           
            return Mathf.Log(scale, ITEM_SCALE_BASE) / 4 + 0.5f;
        }
        
        public static float CalculateScaleFromSliderValue(float sliderValue) {
            // Inverse mapping without a clamp. Slider 0.6 gives exponent 0.4, and 2^0.4 ≈ 1.3195
            // is returned as 1.32 after rounding to two decimals, so a round trip through both
            // methods can drift slightly.
            var exponent = (sliderValue - 0.5f) * 4;
            var scale = Mathf.Pow(ITEM_SCALE_BASE, exponent);
            return (float)Math.Round(scale, 2);
        }
    }

    public class InputValidate
    {
        /// <summary>
        /// These validators return the character to accept it or '\0' to refuse it; charIndex is
        /// not consulted. Digits always pass, and '.' passes only while text has no '.' yet, so
        /// minus signs and a second point are refused.
        /// </summary>
        public static UIInput.OnValidate onValidatePositiveFloat = delegate (string text, int charIndex, char ch)
        {
            if (ch < '0' || ch > '9')
            {
                if (ch == '.' && !text.Contains("."))
                {
                    return ch;
                }

                return '\0';
            }

            return ch;
        };

        /// <summary>
        /// Accepts only '0' to '9', so signs, points and spaces are refused.
        /// </summary>
        public static UIInput.OnValidate onValidatePositiveInt = delegate (string text, int charIndex, char ch)
        {
            if (ch < '0' || ch > '9')
            {
                return '\0';
            }

            return ch;
        };
    }
}
