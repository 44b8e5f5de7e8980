<html>
<body>
<img src="/mclub/images/coupon1.jpg" />
<img src="/mclub/images/coupon2.jpg" />
<img src="/mclub/images/coupon3.jpg" />
</body>
</html>
